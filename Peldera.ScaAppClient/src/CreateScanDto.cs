/*
 * Body for scan creation; the converter sends ScanOrigin by name, e.g. Github, instead of its
 * number.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace Peldera.ScaAppClient
{
    public sealed class CreateScanDto
    {
        public Guid ProjectId { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public ScanOrigin ScanOrigin { get; set; }
    }
}
