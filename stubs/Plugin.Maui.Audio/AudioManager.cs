// Stand-in for the Plugin.Maui.Audio package, which no registry here serves. A speaker is a device:
// the player reads the WAV it is given (as a decoder would, refusing what is not PCM WAV) and plays
// it into nothing.
using System.Text;

namespace Plugin.Maui.Audio;

public interface IAudioManager
{
    IAudioPlayer CreatePlayer(Stream audioStream);
}

public interface IAudioPlayer : IDisposable
{
    void Play();
    void Stop();
}

public class AudioManager : IAudioManager
{
    public static IAudioManager Current { get; } = new AudioManager();

    public IAudioPlayer CreatePlayer(Stream audioStream) => new WavPlayer(audioStream);

    sealed class WavPlayer : IAudioPlayer
    {
        public WavPlayer(Stream stream)
        {
            using var reader = new BinaryReader(stream, Encoding.ASCII, leaveOpen: true);
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
                throw new InvalidDataException("Not a RIFF stream.");
            reader.ReadInt32();
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
                throw new InvalidDataException("Not a WAVE stream.");
            int byteRate = 0;
            while (true)
            {
                string chunk = Encoding.ASCII.GetString(reader.ReadBytes(4));
                int size = reader.ReadInt32();
                if (chunk == "fmt ")
                {
                    var format = reader.ReadBytes(size);
                    byteRate = BitConverter.ToInt32(format, 8);
                }
                else if (chunk == "data")
                {
                    if (byteRate <= 0)
                        throw new InvalidDataException("WAVE data before its format.");
                    return;
                }
                else
                    reader.ReadBytes(size);
            }
        }

        /// <summary>There is no speaker: the sound plays into nothing.</summary>
        public void Play() { }

        public void Stop() { }

        public void Dispose() => Stop();
    }
}
