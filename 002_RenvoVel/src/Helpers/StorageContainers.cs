/*
 * Lowercase names of the storage containers for employee, patron, event, venue and layout images,
 * plus the gallery, file system and report content.
 */
namespace RenvoVel.Helpers
{
    static class StorageContainers
    {
        public const string Employees = "employeesimages";
        public const string Patrons = "patronsimages";
        public const string Events = "eventsimages";
        public const string Venue = "venueimages";
        public const string Layout = "layoutimages";
        public const string Gallery = "gallery";
        public const string FileSystem = "filesystem";
        public const string Reports = "reports";
    }
}
