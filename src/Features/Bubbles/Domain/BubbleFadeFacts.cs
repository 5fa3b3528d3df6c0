namespace ComfortMagicBubbles.Features.Bubbles.Domain
{
    /// <summary>
    /// The conditions of the world right now: the count of bubbled characters
    /// nearby, whether the player is in a crowd area, whether the player is
    /// indoors, the camera's distance from the bubble, the bubble's radius,
    /// and the activity states.
    /// </summary>
    internal struct BubbleFadeFacts
    {
        internal int BubbledCharactersNearby { get; set; }

        internal bool InCrowdArea { get; set; }

        internal bool Indoors { get; set; }

        /// <summary>
        /// Measured to the bubble's centre. CameraClose subtracts the radius to get the distance to
        /// the surface.
        /// </summary>
        internal float CameraDistanceMetres { get; set; }

        /// <summary>
        /// Zero or less turns the camera rule off.
        /// </summary>
        internal float BubbleRadiusMetres { get; set; }

        internal bool Mounted { get; set; }

        internal bool Aiming { get; set; }

        internal bool Building { get; set; }

        internal bool Night { get; set; }
    }
}
