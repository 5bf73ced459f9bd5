namespace KingdomOfPromisesV2.Dialogue
{
    /// <summary>
    /// Результат карточки.
    /// </summary>
    public enum KopV2DialogueResolution
    {
        /// <summary>
        /// Mirrors RegionActionType with the same order, None, Promise and Raid.
        /// </summary>
        None,
        Promise,
        Raid
    }
}
