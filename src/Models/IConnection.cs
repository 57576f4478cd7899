namespace SoldaNex.Models;

public interface IConnection
{
    /// <summary>
    /// Shared contract for an instrument link; callers check IsOpen before reading or writing.
    /// </summary>
    bool IsOpen { get; }
    int BytesToRead { get; }
    string ConnectionInfo { get; }

    bool Open();

    bool Write(string data);

    string ReadExisting();
    int Read(byte[] buffer, int offset, int count);

    void ClosePort();
}
