/*
 * Contract that turns an integer die id into its display string.
 */
namespace dorlaNia
{
    public interface IDieIdToDieDisplayIdConverter
    {
        string GetDisplayIdFromDieId(int dieId);
    }
}
