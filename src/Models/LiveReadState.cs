/*
 * Int-backed states for a live read: ByteCount is 0 and ByteData is 1.
 */
namespace SoldaNex.Models;

public enum LiveReadState : int
{
    ByteCount,
    ByteData
}
