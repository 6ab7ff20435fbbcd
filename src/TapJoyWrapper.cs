/// <summary>
/// Thin facade over TapjoyInterface, used through Singleton&lt;TapJoyWrapper&gt;.Instance. Init
/// hooks Open and the resume, fixed-update and exit handlers onto GameStatic events. Each call to
/// Init adds another set of handlers, so repeated calls make every handler run repeatedly. The
/// other methods pass straight through, and ConsumeTapJoyPointPool reads the current server balance
/// and consumes all of it in one call.
/// </summary>
public class TapJoyWrapper : Singleton<TapJoyWrapper>
{
	private const string AppID		= "YOUR_TAPJOY_APP_ID";
	private const string AppSecret	= "YOUR_TAPJOY_APP_SECRET";
	
	public void Init()
	{
		GameStatic.Instance.InitEvent 		+= Open;
		GameStatic.Instance.ResumeEvent 	+= OnApplicationResume;
		GameStatic.Instance.FixedUpdateEvent += OnApplicationUpdate;
		GameStatic.Instance.ExitEvent 		+= OnApplicationDestroy;
	}

	public void Open()
	{
		bool enableDebug = true;
		TapjoyInterface.Initialize( AppID, AppSecret, enableDebug );
	}
	
	public void OnApplicationResume()
	{
		TapjoyInterface.OnResume();
	}

	public void OnApplicationUpdate()
	{
		TapjoyInterface.Update();
	}

	public void OnApplicationDestroy()
	{
		TapjoyInterface.Destroy();
	}

	public void OpenInterface()
	{
		TapjoyInterface.OpenTapjoyInterface();
	}
	
	public uint GetTapJoyPointsPoolValue()
	{
		return TapjoyInterface.GetServerTapjoyPoints();
	}
	
	public bool InterfaceIsOpen()	
	{
		return TapjoyInterface.InterfaceIsOpen();
	}

	public bool ConsumeTapJoyPointPool()
	{
		return TapjoyInterface.ConsumeServerTapjoyPoints(TapjoyInterface.GetServerTapjoyPoints());
	}

	public uint ConvertTapJoyPointsToHardCurrency(uint tapJoyPoints)
	{
		return TapjoyInterface.ConvertPointsToGameCurrency(tapJoyPoints);
	}
}
