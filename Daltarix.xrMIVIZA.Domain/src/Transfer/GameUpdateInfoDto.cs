/*
 * Plain data holder for an update's creation time, archive hash and archive download URL, all
 * settable.
 */
using System;

namespace Daltarix.xrMIVIZA.Domain.Transfer
{
    public class GameUpdateInfoDto
    {
        public DateTime CreatedAt { get; set; }
        public string ArchiveHash { get; set; }
        public string ArchiveDownloadUrl { get; set; }
    }
}
