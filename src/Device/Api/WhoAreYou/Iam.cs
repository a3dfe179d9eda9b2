/*
 * Identities a device can report, where NotSure is the zero default.
 */
namespace Configurator.Device.Api.WhoAreYou
{
    public enum Iam
    {
        NotSure = 0,
        H6H2 = 149
    }
}
