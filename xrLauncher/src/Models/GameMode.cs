/*
 * Pairs a game mode identifier with its display name.
 */
namespace xrLauncher.Models
{
    public class GameMode
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }
    }
}
