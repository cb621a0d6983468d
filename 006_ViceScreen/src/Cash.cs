namespace ViceScreen;

/// <summary>
/// A named payment amount shown on the customer screen.
/// </summary>
public class Cash
{
    public string Name { get; set; }
    public double Money { get; set; }
}
