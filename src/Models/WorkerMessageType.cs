/*
 * Message kinds a worker can send; the trailing comments give each member's implicit integer
 * value, from 0 to 7.
 */
namespace SoldaNex.Models;

public enum WorkerMessageType
{
    ResetComs,              // 0
    SetXY,                  // 1
    PixelData,              // 2
    Closed,                 // 3
    SerialNumber,           // 4
    ComsError,              // 5
    InvalidInstrument,      // 6
    Progress                // 7
}
