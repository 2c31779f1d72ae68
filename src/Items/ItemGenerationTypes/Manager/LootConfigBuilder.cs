/*
 * Static Build method accepts a LootCalculator and has an empty body.
 */
namespace Items.ItemGenerationTypes.Manager
{
    public class LootConfigBuilder
    {
        public static void Build(LootCalculator calculator)
        {
        }
    }
}
