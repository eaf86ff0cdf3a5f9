using System;
using System.IO;
using System.Net;
using System.Text;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using System.Collections.Generic;

public class WebStream : MonoBehaviour {
	Texture2D tex;
	Stream stream;
	List<Byte> imageBytes;
	BinaryReader reader;
	bool isLoadStart;

	public Image frameVideo;
	Coroutine liveview;
	DateTime last_fullframe_time;

	public void GetVideo(String url, bool looping)
	{
		try {
			Debug.Log("LIVEVIEW URL STREAMING: " + url);

			// A 2x2 placeholder; LoadImage resizes the texture to each decoded frame's dimensions.
			tex = new Texture2D(2, 2);
			imageBytes = new List<byte>();

			var request = WebRequest.Create(url);
			stream = request.GetResponse().GetResponseStream();
		} catch (WebException e)
		{
			Debug.Log("ERROR NETWORK REQUEST: " + e.Message);
		}catch (IOException e) {
			Debug.Log ("ERROR NETWORK REQUEST IO: " + e.Message);
		}

		// A failed request leaves the stream null, so no reader or coroutine is started.
		if (stream == null) {
			return;
		}
			
		reader = new BinaryReader(new BufferedStream(stream), new ASCIIEncoding());

		isLoadStart = false;
		liveview = StartCoroutine(GetFrame(looping));
	}

	public void stopVideo() {
		StopCoroutine (liveview);
		stream.Close ();
	}

	IEnumerator GetFrame(bool isLooping)
	{
		last_fullframe_time = DateTime.Now;

		int lastImageByte = 0;
		int coutLastBayte = 0;
		Debug.Log ("LiveViewStart...");
		while (isLooping) {
			Byte byteData1 = reader.ReadByte ();
			Byte byteData2 = reader.ReadByte ();

			if (!isLoadStart) {
				// Bytes before a 0xFF 0xD8 start marker are dropped until a frame begins.
				if (byteData1 == 0xFF && byteData2 == 0xD8) {
					imageBytes.Add (byteData1);
					imageBytes.Add (byteData2);
					isLoadStart = true;
				}
			} else {
				imageBytes.Add (byteData1);
				imageBytes.Add (byteData2);

				if (byteData1 == 0xFF && byteData2 == 0xD9) {

					last_fullframe_time = DateTime.Now;

					tex.LoadImage(imageBytes.ToArray());
					frameVideo.sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), Vector2.zero);

					// Counts consecutive frames with the same byte length; 30 in a row ends the
					// stream below.
					if (imageBytes.Count == lastImageByte) {
						coutLastBayte++;
					} else {
						coutLastBayte = 0;
					}
					lastImageByte = imageBytes.Count;

					imageBytes.Clear ();
					isLoadStart = false;

					// Yields after each complete frame, so at most one frame is decoded per Unity
					// frame.
					yield return null;
				}
			}

			//end streaming
			if (coutLastBayte == 30) {
				isLooping = false;
				stream.Close ();
				Debug.Log ("Streaming finish");
				yield break;
			}

			//connection timeout
			if ((DateTime.Now - last_fullframe_time).TotalSeconds > 2) {
				Debug.Log("BLOCCATO");
				yield return new WaitForSeconds(0.1f);
			}
		}
	}
}
