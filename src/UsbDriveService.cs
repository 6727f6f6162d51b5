/*
 * Lists the drives Windows reports as removable; the filter is applied lazily, so each drive type
 * is read only when the result is enumerated.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LormeLix
{
    class UsbDriveService
    {
        public static IEnumerable<DriveInfo> GetAllRemovableDrives()
        {
            return DriveInfo.GetDrives().AsEnumerable().Where(drive => drive.DriveType == DriveType.Removable);
        }
    }
}
