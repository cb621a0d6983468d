/*
 * Holds a coupon's type, group type and its name, SKU, title, decimal buy, market and deal prices,
 * per-coupon and per-order limits, use count, a verify token and a code string.
 */
namespace Com.Dalvedex.Business.Coupon;
public class ConvertedTrirdPlatformCoupon
{
	public int couponType { get; set; }

	public string skuID { get; set; }

	public string couponTitle { get; set; }

	public int couponGroupType { get; set; }

	public string couponGroupTypeName { get; set; }

	public decimal couponBuyPrice { get; set; }

	public decimal couponMarketPrice { get; set; }

	public int couponMaxNum { get; set; }

	public string currentVerifyToken { get; set; }

	public int orderMaxNum { get; set; }

	public decimal dealPrice { get; set; }

	public int useNum { get; set; }

	/// <summary>
	/// All codes sit in one string; splitting them is left to the caller.
	/// </summary>
	public string ValidateCodes { get; set; }
}
