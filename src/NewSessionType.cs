/*
 * Selects whether GetView creates a new session or imports a downloaded one.
 */
namespace Brimerel.MIP.UI.NewSessionModule
{
    public enum NewSessionType
    {
        New,
        Download,
    }
}
