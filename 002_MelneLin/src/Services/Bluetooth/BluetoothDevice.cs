namespace MelneLin.Services.Bluetooth
{
    /// <summary>
    /// ToString returns Name, which starts as an empty string rather than null.
    /// </summary>
    public class BluetoothDevice
    {
        public override string ToString() => Name;
        public string Name { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
    }
}
