/*
 * Delegate type for handlers that accept, reject or rename a candidate name.
 */
namespace C1.Data
{
    internal delegate void NameConflictEventHandler(object sender, NameConflictEventArgs e);
}
