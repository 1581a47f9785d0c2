/*
 * Int64 ids for two metadata items, culture and time zone.
 */
using System;

namespace RenvoVel.Helpers
{
    static class MetadataItemsId
    {
        public const Int64 Culture = 1;
        public const Int64 TimeZone = 2;
    }
}
