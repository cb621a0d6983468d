namespace ViceScreen;

/// <summary>
/// Price and Quantity are kept as text; only Total and SubTotal are numeric.
/// </summary>
public class Caip
{
    public string Name { get; set; }
    public string Price { get; set; }
    public string Quantity { get; set; }
    public double Total { get; set; }
    public double SubTotal { get; set; }
    public string ID { get; set; }
    public bool UseCamera { get; set; }
}
