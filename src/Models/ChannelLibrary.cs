/*
 * Holds the user's channel lists in an observable collection. Lookup by id falls back to the first
 * list, and the factory builds a library with one default list plus a favourites list.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace RelayPlayer.Models
{
    public class ChannelLibrary
    {
        public int SchemaVersion { get; set; } = 2;

        public ObservableCollection<ChannelList> Lists { get; set; } = new ObservableCollection<ChannelList>();

        /// <summary>
        /// When no Id matches, the first list is returned; the result is null only when Lists is
        /// empty.
        /// </summary>
        public ChannelList GetList(string id)
            => Lists.FirstOrDefault(l => l.Id == id) ?? Lists.FirstOrDefault();

        // Makes sure a list flagged as favourites exists, creating it if needed.
        public void EnsureFavourites()
        {
            // Any flagged list counts, whatever its Id, so calling this again adds no duplicate.
            if (Lists.Any(l => l.IsFavourites)) return;
            Lists.Add(new ChannelList { Id = "favourites", Name = "Favourites", IsFavourites = true });
        }

        public static ChannelLibrary CreateDefault()
        {
            var lib = new ChannelLibrary { Lists = { new ChannelList { Name = "Default" } } };
            lib.EnsureFavourites();
            return lib;
        }
    }
}
