/// <summary>
/// Marks items that can be moved between inventories, containers and shops.
/// </summary>
public interface ITradable {
}
