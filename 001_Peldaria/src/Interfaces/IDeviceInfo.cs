/*
 * Contract returning an identifier string for the current device.
 */
namespace Peldaria.Interfaces
{
    public interface IDeviceInfo
    {
        string DeviceID();
    }
}
