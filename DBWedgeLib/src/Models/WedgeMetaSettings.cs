/*
 * Records the versions for which default sinks were added and what's-new was shown.
 */
using System;

namespace DBWedgeLib.Models
{
    public class WedgeMetaSettings
    {
        public Version AddedDefaultSampleSinksForVersion { get; set; } = new Version();

        public Version WhatsNewShownForVersion { get; set; } = new Version();
    }
}
