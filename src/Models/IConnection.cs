/*
 * Contract for a connection that opens, writes strings, reads pending text or bytes, then closes.
 */
namespace SoldaNex.Models;

public interface IConnection
{
    bool IsOpen { get; }
    int BytesToRead { get; }
    string ConnectionInfo { get; }

    bool Open();

    bool Write(string data);

    string ReadExisting();
    int Read(byte[] buffer, int offset, int count);

    void ClosePort();
}
