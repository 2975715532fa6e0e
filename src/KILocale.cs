using System.Globalization;
using System.Threading;

/// <summary>
/// The locale the game runs in. It has none until SetLocale is first called (Name is then empty
/// and numbers format invariantly); each change sets the thread's culture and tells listeners.
/// </summary>
public class KILocale : Singleton<KILocale>
{
	public delegate void LocaleChangedDelegate(CultureInfo a_cultureInfo, string a_isoCode);

	public event LocaleChangedDelegate OnLocaleChanged;

	public LocIsoCode LocIsoCode { get; private set; }

	public CultureInfo Culture { get; private set; }

	/// <summary>
	/// The .NET culture name, e.g. "en-US".
	/// </summary>
	public string Name
	{
		get { return (LocIsoCode != null) ? LocIsoCode.DotNetIsoCode : string.Empty; }
	}

	/// <summary>
	/// The game's own code for the current locale, English while none is set.
	/// </summary>
	public string IsoCode
	{
		get { return (LocIsoCode ?? LocIsoCode.English).KIIsoCode; }
	}

	public NumberFormatInfo NumberFormat
	{
		get { return (Culture ?? CultureInfo.InvariantCulture).NumberFormat; }
	}

	/// <summary>
	/// False when the code names no culture; the locale then stays as it was.
	/// </summary>
	public bool SetLocale(LocIsoCode a_locale)
	{
		if (a_locale == null)
		{
			return false;
		}

		CultureInfo culture;
		try
		{
			culture = CultureInfo.GetCultureInfo(a_locale.DotNetIsoCode);
		}
		catch (CultureNotFoundException)
		{
			return false;
		}

		Thread.CurrentThread.CurrentCulture = culture;
		Culture = culture;
		LocIsoCode = a_locale;

		if (OnLocaleChanged != null)
		{
			OnLocaleChanged(culture, a_locale.KIIsoCode);
		}
		return true;
	}
}
