using System;
using System.Reflection;
using Accounting;
using static Accounting.Ledger;
using static Factory;
using Newtonsoft.Json;

namespace Store
{
	
/// \brief Factory creator class used to create a store item
public abstract class Creator : ICreator
{	
	/// <summary>
	/// Every creator starts tagged as released in the first version; subclasses or deserialization
	/// may overwrite it.
	/// </summary>
	public Creator()
	{
		ReleasedVersion = "V.1.0.0";
	}
	
	[JsonIgnore]
	/// Useful field used in editor code to produce strings that can be passed
	/// into server code where the server would need to create the ID based on the currency type
	/// and not store the ID directly, for these cases the server uses a Factory so the ID is
	/// no longer static
	public virtual string ExportProductCurrency { get { return null; } }
	
	[JsonIgnore]
	/// \brief Ability to refund a purchase
	public abstract bool CanRefund { get; }
	
	[JsonProperty]
	/// Human readable name, mainaly used for admin tools
	public string ItemName { get; protected set; }
	
	[JsonProperty]
	/// Human readable description as to what this item does
	public string ItemDesc { get; protected set; }
	
	[JsonProperty]
	/// ItemType - what does this item do?
	public ItemType ItemType { get; protected set; }
	
	[JsonProperty]
	/// Version in which this item was released
	public string ReleasedVersion { get; protected set; }
	
	/// \brief Passes the base parameters over to an inheriting class's
	/// implementation
	public override object Create(ICreator.CreateParams a_params) 
	{ 
		// Any parameter object that is not a StoreCreateParams yields null without calling
		// CreateProduct, so callers must check for a null product.
		StoreCreateParams @params = a_params as StoreCreateParams;
		if (@params == null) { return null; }
		return CreateProduct(@params); 
	}
	
	/// \brief Virtual type-cast method needs overriding
	public abstract object CreateProduct(StoreCreateParams a_params);

	/// \brief Manages the \p StoreCreateParams
	public class StoreCreateParams : ICreator.CreateParams
	{
		/// \brief Amount of this type of store item we want
		public int Quantity { get; set; }
		
		/// \brief Additional parameters we may need to pass to help create
		public object[] CustomFields { get; set; }
		
		/// \brief Constructor
		public StoreCreateParams(int a_quantity, params object[] a_params)
		{
			Quantity = a_quantity;
			CustomFields = a_params;
		}
	}

	/// \brief Refunds a \p Creator with the provided parameters
	public virtual void Refund(int a_quantity, string a_transRefNum, Reason a_reason = Reason.Refund)
	{
	}
	
	/// \brief Helper method to extract the transaction reference number from the CreatorParams array
	protected string GetTransRefNumFromParameters(object[] a_extraParameters)
	{
		string transRefNum = string.Empty;
		// Slot 0 of the custom fields holds the transaction reference number; a missing, null-free
		// non-string or absent entry leaves it empty, as does a null element in slot 0.
		if(a_extraParameters != null && a_extraParameters.Length > 0 && a_extraParameters[0] != null && a_extraParameters[0].GetType() == BasicReflectionTypes.StringType)
		{
			transRefNum = (string)a_extraParameters[0];	
		}
		return transRefNum;
	}
	
	/// \brief Helper method to extract the reason from the CreatorParams array
	protected Reason GetReasonFromParameters(object[] a_extraParameters)
	{
		Reason reason = Reason.Unknown;
		// Slot 1 holds the Reason; the exact type must match, so a boxed int is not accepted and
		// the result stays Unknown.
		if(a_extraParameters != null && a_extraParameters.Length > 1 && a_extraParameters[1] != null && a_extraParameters[1].GetType() == typeof(Reason))
		{
			reason = (Reason)a_extraParameters[1];	
		}
		return reason;
	}
	
	/// \brief Helper method to extract the game detail from the CreatorParams array
	protected string GetGameDetailFromParameters(object[] a_extraParameters)
	{
		string gameDetail = string.Empty;
		// Slot 2 holds the game detail string, read by the same rules as slot 0.
		if(a_extraParameters != null && a_extraParameters.Length > 2 && a_extraParameters[2] != null && a_extraParameters[2].GetType() == BasicReflectionTypes.StringType)
		{
			gameDetail = (string)a_extraParameters[2];	
		}
		return gameDetail;
	}
	
	public override void OnBeforeSerialize()
	{
		//ItemType does not serialize the name field, so we need to do it manually sometimes
		if(ItemType != null && string.IsNullOrEmpty((string)ItemType) == true) 
		{
			BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.CreateInstance;
			ItemType = (ItemType)Activator.CreateInstance(typeof(ItemType), flags, null, new object[] {this.GetType().ToString(), ItemType.Type}, null);
		}
	}
}
}
