// Stand-in for the simulation module's validation contracts (LANNOLOR.Welrilio.SimulationModule.Interface).
namespace LANNOLOR.Welrilio.SimulationModule.Interface
{
    public enum ValidationItemType
    {
        Error,
        Warning,
    }

    /// <summary>One engine validation message, located on a row (at a chainage for links).</summary>
    public interface IValidationItem
    {
        string MUID { get; }

        double Chainage { get; }

        ValidationItemType Type { get; }

        string LocationTable { get; }

        string Text { get; }
    }
}
