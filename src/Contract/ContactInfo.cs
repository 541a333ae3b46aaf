#define TRACE


namespace Contract
{
    /// <summary>
    /// Structure representing contact information
    /// </summary>
    public struct ContactInfo
    {
        /// <summary>
        /// Request number; a default-initialised struct holds zero here.
        /// </summary>
        public int requestId;
    }

}
