/*
 * Builds an "id:version" distribution label from the distro fields, preferring the version number
 * and falling back to the codename.
 */
using System.Collections.Generic;

namespace ImageResolver.Domain.Syft
{
    public class SyftDistro
    {
        public string Id { get; set; }

        public string VersionID { get; set; }

        public string VersionCodename { get; set; }
        public string Distribution
        {
            get
            {
                // Null unless there is an id and at least one version field.
                if (Id == null || (VersionID == null && VersionCodename == null)) return null;

                return GetByCodeName();
            }
        }

        private string GetByCodeName()
        {
            Dictionary<string, string> debianVesion = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase){
                {"trixie", "13"}
            };
            // Lookup ignores case, so id "debian", blank VersionID and codename "Trixie" give
            // "debian:13".
            if (string.IsNullOrWhiteSpace(VersionID) && VersionCodename != null && debianVesion.TryGetValue(VersionCodename, out string version))

            {
                return Id + ":" + version;
            }
            // With id "alpine" and VersionID "3.18", this gives "alpine:3.18".
            return Id + ":" + (VersionID ?? VersionCodename);
        }
    }
}
