/*
 * Exercises ExeServer only through its UCOfficeIntegration interface, without the IM app: a fixed
 * authentication string, a feature mask of exactly unlisted, client and automation, an automation
 * object, and NotImplementedException for interface value zero.
 */
using Microsoft.Office.Uc;
using OutOfProcCOM;
using Xunit;

namespace OutOfProcCOM.Tests;

public class ExeServerTests
{
    [Fact]
    public void OfficeHandshakeServesClientAndAutomationOnly()
    {
        UCOfficeIntegration server = new ExeServer();

        Assert.Equal("<authenticationinfo>", server.GetAuthenticationInfo("7.0.0"));
        Assert.Equal(
            OIFeature.OIFeature_UNLISTED | OIFeature.OIFeature_CLIENT | OIFeature.OIFeature_AUTOMATION,
            server.GetSupportedFeatures("7.0.0"));
        Assert.IsType<IMAutomation>(server.GetInterface("7.0.0", OIInterface.OI_INTERFACE_AUTOMATION));
        Assert.Throws<NotImplementedException>(() => server.GetInterface("7.0.0", (OIInterface)0));
    }
}
