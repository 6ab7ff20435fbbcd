/*
 * Scrolls the crawl strings across the screen one at a time. Update moves the anchor left at 200
 * units per second. Once the text's right edge passes -crawlStart, the next string is shown and
 * repositioned, wrapping back to the first.
 */
using UnityEngine;

public class TextCrawl : MonoBehaviour {
	public BriteviaText crawlText;
	public GameObject crawlAnchor;
	private string[] crawlStrings;
	
	private const float CrawlRate = -200.0f;

	private int crawlStringIndex = 0;
	private float crawlPosition = 0.0f;
	private float crawlStart;
	private float crawlTextWidth = 0.0f;

	void Start()
	{
		crawlStrings = GameData.GenericGameData.CrawlStrings;
		// Half the screen width in pixels; a 1024-wide screen gives 512.
		crawlStart = Screen.width / 2;
		ShowCrawlString( 0 );
	}

	void Update()
	{
		// update the crawl
		crawlPosition += Time.deltaTime * CrawlRate;
		
		Vector3 pos = crawlAnchor.transform.position;
		pos.x = crawlPosition;
		crawlAnchor.transform.position = pos;
		
		// advance to the next string when this one starts to exit the screen
		if ( crawlPosition + crawlTextWidth < -crawlStart )
		{
			AdvanceCrawlString();
		}
		else
		{
			// The renderer hidden by ShowCrawlString comes back here, after the anchor has been
			// moved to the new start.
			crawlText.renderer.enabled = true; 	
		}
	}

	void ShowCrawlString( int n )
	{
		if ( n < 0 || n >= crawlStrings.Length )
		{
			Debug.LogError( "Invalid crawl string index!" );
			return;
		}

		crawlText.Text = crawlStrings[ n ];
		crawlStringIndex = n;
		
		MeshFilter mf = crawlText.GetComponent<MeshFilter>();
		
		if ( mf != null )
		{
			Mesh m = mf.sharedMesh;
			crawlTextWidth = m.bounds.size.x;
			// Starts right of crawlStart by half of (center - min), a quarter of the mesh width; a
			// 400-wide mesh starts 100 past crawlStart.
			crawlPosition = crawlStart + ( m.bounds.center.x - m.bounds.min.x ) * 0.5f;
		}
		
		// hide the initial string while we set stuff up
		crawlText.renderer.enabled = false;
	}

	void AdvanceCrawlString()
	{
		crawlStringIndex++;
		crawlStringIndex %= crawlStrings.Length;
		
		ShowCrawlString( crawlStringIndex );
	}
}
