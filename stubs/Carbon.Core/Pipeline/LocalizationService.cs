// Stands in for the absent engine: localisation. No string tables are loaded here, so a text
// evaluates to itself.
namespace Carbon.Core.Pipeline
{
    public static class LocalizationService
    {
        private static readonly Evaluator sEvaluator = new Evaluator();

        public static Evaluator GetEvaluator(string language) => sEvaluator;

        public sealed class Evaluator
        {
            public string Evaluate(string text) => text;
        }
    }
}
