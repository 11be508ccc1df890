/*
 * Reply to scan creation, from which only the new scan id is read.
 */
using System;


namespace Peldera.ScaAppClient
{
    public sealed class ScanDto
    {
        public Guid ScanId { get; set; }
    }
}
