/*
 * Queries the reel over an IBluetoothManager resolved from App.Services and caches what it reports
 * in static properties for the rest of the app. InitializeAsync first reads the stored device name
 * and the app version, then sends the reel-info command, then the probe-info command. Each is
 * awaited in turn, so only one response handler is subscribed at a time. Every step swallows its
 * own exceptions, so a failed query leaves its properties at their earlier values, which are null
 * on the first run.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using MelneLin.Helper;
using MelneLin.Resources.String;

namespace MelneLin.Services.Bluetooth;

public static class BluetoothReelInfo
{
    /// <summary>
    /// Resolved once by the static constructor. If no service is registered it stays null and every
    /// send throws, which the callers swallow.
    /// </summary>
    private static IBluetoothManager? _bluetoothManager;

    // Properties to hold parsed values
    public static string? System { get; private set; }
    public static string? ProbeFirmware { get; private set; }
    public static string? ReelFirmware { get; private set; }
    public static string? SerialNumber { get; private set; }
    public static string? CalibrationDate { get; private set; }
    public static string? GaugeLength { get; private set; }
    public static string? BluetoothID { get; private set; }
    public static  string? Version { get; private set; }
    public static bool BluetoothInUse { get; set; } = false;
    static BluetoothReelInfo()
    {
        _bluetoothManager = App.Services.GetService<IBluetoothManager>();
    }

    /// <summary>
    /// Initialize all reel and probe info, including Bluetooth device info.
    /// </summary>
    public static async Task InitializeAsync()
    {
        GetDeviceDetails();
        await GetReelInfoAsync();
        await GetProbeInfoAsync();
    }

    /// <summary>
    /// Gets local device details: Bluetooth name and app version.
    /// </summary>
    private static void GetDeviceDetails()
    {
        try
        {
            BluetoothID = BluetoothMemory.GetLastDeviceName() ;
            Version = Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString;
            
        }
        catch (Exception ) { }
    }

    /// <summary>
    /// Sends the reel-info command via BluetoothManager and stores the response.
    /// </summary>
    private static async Task GetReelInfoAsync()
    {
        try
        {
           
            // The whole trimmed reply is stored. A 500 ms timeout or any other failure leaves
            // ReelFirmware unchanged.
            ReelFirmware =  (await SendAndReceiveAsync(ConstantsHelpers.CommandGetReelInfo.Trim(), TimeSpan.FromMilliseconds(500))).Trim();
           
        }
        catch (Exception ) { }
    }

    /// <summary>
    /// Sends the probe-info command, parses fields, and stores each.
    /// </summary>
    private static async Task GetProbeInfoAsync()
    {
        try
        {
          
            // Attempt up to 3 times in case of invalid response format
           
            int count = 0;
            string[] fields;
            do
            {
              

                // A timeout throws out of this loop into the catch. Retries therefore only happen
                // for replies that arrive but split into fewer than six parts.
                var response = await SendAndReceiveAsync(ConstantsHelpers.CommandGetProbe.Trim(),TimeSpan.FromSeconds(2));
                // Example: the reply \x02A\x1EB\x1EC\x1ED\x1EE\x03\n splits into seven parts. Part
                // 0 is empty, A to E are parts 1 to 5, and the line end is last.
                fields = response.Split(new[] { '\x02', '\x03', '\x1E' });
              

                count++;
            } while (fields.Length < 6 && count < 3);


            // After retries, if not 6 fields, fail early
            if (fields.Length < 6)
                throw new InvalidOperationException("Failed to read probe info after retries.");

            // Parse fields: [1]=System, [2]=ProbeFirmware, [3]=SerialNumber, [4]=CalibrationDate, [5]=GaugeLength
            System = fields[1].Trim();
            ProbeFirmware = fields[2].Trim();
            SerialNumber = fields[3].Trim();
            CalibrationDate = fields[4].Trim();
            GaugeLength = fields[5].Trim();
            


        }
        catch ( Exception ) { }
    }

    private static async Task<string> SendAndReceiveAsync(string command, TimeSpan timeout)
    {
        if (_bluetoothManager == null)
            throw new InvalidOperationException("BluetoothManager is not initialized.");

        // Continuations run asynchronously, so the awaiting code does not resume inline on the
        // thread raising DataReceived.
        var tcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        var sb = new StringBuilder();

        EventHandler<byte[]> handler = null;
        handler = (sender, data) =>
        {
            var chunk = Encoding.ASCII.GetString(data);
            sb.Append(chunk);
            // Only the newest chunk is checked, which is enough because each terminator is a
            // single character. The result is the whole buffer so far.
            if (chunk.Contains("\n") || chunk.Contains("\u0004"))
                tcs.TrySetResult(sb.ToString());
        };

        // Subscribed before sending, so an immediate reply is not missed. It is removed in finally
        // on every exit path.
        _bluetoothManager.DataReceived += handler;
        try
        {
            await _bluetoothManager.SendAsync(command);

            var completed = await Task.WhenAny(tcs.Task, Task.Delay(timeout));
            if (completed != tcs.Task)
                throw new TimeoutException($"No complete response within {timeout.TotalSeconds}s");

            return await tcs.Task;
        }
        finally
        {
            _bluetoothManager.DataReceived -= handler;
        }
    }

   
    
}
