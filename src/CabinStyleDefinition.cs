using StardewModdingAPI;

namespace CabinStyles
{
    /// <summary>Defines a cabin exterior style.</summary>
    internal sealed class CabinStyleDefinition
    {
        /*********
        ** Accessors
        *********/
        /// <summary>The unique style ID.</summary>
        public string Id { get; set; } = "";

        /// <summary>The display name.</summary>
        public string Name { get; set; } = "";

        /// <summary>The style description.</summary>
        public string Description { get; set; } = "";

        /// <summary>Whether this style supports seasonal textures.</summary>
        public bool Seasonal { get; set; } = false;

        /// <summary>Get the texture path for a given season.</summary>
        /// <param name="season">The season.</param>
        public string GetTexturePath(string season)
        {
            // Seasonal styles pick one file per season, named after the season argument as given
            // (e.g. "spring" gives "spring.png"). Non-seasonal styles ignore the season and always
            // use "texture.png".
            string fileName = this.Seasonal ? $"{season}.png" : "texture.png";
            // The ID becomes a folder name, so a style with ID "rustic" and season "fall" resolves
            // to "assets/textures/rustic/fall.png".
            return $"assets/textures/{this.Id}/{fileName}";
        }

        /// <summary>Get the farmhouse texture path for a given season.</summary>
        /// <param name="season">The season.</param>
        public string GetFarmhouseTexturePath(string season)
        {
            string fileName = this.Seasonal ? $"{season}.png" : "texture.png";
            // Same file naming as cabins, but under a separate folder, so the farmhouse art for a
            // style is stored apart from its cabin art.
            return $"assets/farmhouse-textures/{this.Id}/{fileName}";
        }
    }
}
