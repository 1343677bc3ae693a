namespace NORDEVEX.Collector
{
    /// <summary>
    /// One thing that happened in the game, sent to the collector to advance quest and
    /// achievement conditions. Only the fields that the event type needs are set.
    /// </summary>
    public struct CollectorEvent
    {
        public CollectorEventType eventType;
        /// <summary>The amount counted (a count, a total, a floor number, ...).</summary>
        public int value;
        public ItemID itemID;
        public ItemTag itemTag;
        public ItemRarity itemRarity;
        public CharacterID characterID;
        public int difficultyID;
    }
}
