// Stand-in for the SolmeTix framework's device services: the host sets the kind of device.
namespace SolmeTix.Device.Core
{
    public enum DeviceType
    {
        Phone,
        Tablet
    }

    public interface IDeviceService
    {
        DeviceType DeviceType { get; }
    }

    public class DeviceService : IDeviceService
    {
        public DeviceType DeviceType { get; set; }
    }
}
