/*
 * Holds a Bluetooth device's name and address, and displays as its name.
 */
namespace MelneLin.Services.Bluetooth
{
    public class BluetoothDeviceInfo
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public override string ToString() => Name;
    }
}
