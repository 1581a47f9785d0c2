/*
 * Three file operations: save to a file, load from a file, or load from the server.
 */
namespace RenvoVel.Helpers
{
    enum FileAction
    {
        SaveToFile,
        LoadFromFile,
        LoadFromServer,
    }
}
