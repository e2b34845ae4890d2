namespace OptL
{
    /// <summary>
    /// Which days ClassicOptionLevelsGenerator2 exports to CSV.
    /// </summary>
    public enum ClassicOptionLevelStyle
    {
        [FieldDisplayName("Не сохранять")]
        NoExport,
        [FieldDisplayName("Все дни")]
        All,
        [FieldDisplayName("Только последний день")]
        OnlyLast
    }
}
