namespace AcombaService.Model
{
    /// <summary>
    /// Slots of a product's descriptions (get_PrDescription).
    /// </summary>
    public enum Language
    {
        FRENCH = 0,
        ENGLISH = 1,
        SPANISH = 2
    }
}
