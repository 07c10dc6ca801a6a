namespace TelveLin.Installer.Model
{
	/// <summary>
	/// The state of an order in the installation registry
	/// </summary>
	public enum OrderStatus
	{
		Available,
		Locked,
		Expired
	}
}
