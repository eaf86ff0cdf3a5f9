using System;
using System.IO;
using System.Net;
using System.Text;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using System.Collections.Generic;
using System.Threading.Tasks;

public class WebStream : MonoBehaviour {
	Texture2D tex;
	Sprite frameSprite;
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

			// A 2x2 placeholder, made once; LoadImage resizes the texture to each decoded frame's
			// dimensions.
			if (tex == null)
				tex = new Texture2D(2, 2);
			imageBytes = new List<byte>();

			// A failed request must not leave the stream of an earlier call in place.
			stream = null;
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
		// Both are null when the request of GetVideo failed.
		if (liveview != null)
			StopCoroutine (liveview);
		if (stream != null)
			stream.Close ();
	}

	IEnumerator GetFrame(bool isLooping)
	{
		last_fullframe_time = DateTime.Now;

		int lastImageByte = 0;
		int coutLastBayte = 0;
		// The stream is read in blocks and each byte is paired with the one before it, so a marker
		// is found at any offset.
		byte[] block = new byte[4096];
		int blockLength = 0;
		int blockIndex = 0;
		Byte byteData2 = 0;
		Debug.Log ("LiveViewStart...");
		while (isLooping) {
			if (blockIndex == blockLength) {
				// The game goes on while the camera sends the next block.
				Task<int> read = reader.BaseStream.ReadAsync (block, 0, block.Length);
				while (!read.IsCompleted) {
					//connection timeout
					if ((DateTime.Now - last_fullframe_time).TotalSeconds > 2) {
						Debug.Log("BLOCCATO");
						yield return new WaitForSeconds(0.1f);
					} else {
						yield return null;
					}
				}

				// The camera closed the stream or the connection broke.
				if (read.IsFaulted || read.Result == 0) {
					stream.Close ();
					Debug.Log ("Streaming finish");
					yield break;
				}
				blockLength = read.Result;
				blockIndex = 0;
			}
			Byte byteData1 = byteData2;
			byteData2 = block [blockIndex++];

			if (!isLoadStart) {
				// Bytes before a 0xFF 0xD8 start marker are dropped until a frame begins.
				if (byteData1 == 0xFF && byteData2 == 0xD8) {
					imageBytes.Add (byteData1);
					imageBytes.Add (byteData2);
					isLoadStart = true;
				}
			} else {
				imageBytes.Add (byteData2);

				if (byteData1 == 0xFF && byteData2 == 0xD9) {

					last_fullframe_time = DateTime.Now;

					tex.LoadImage(imageBytes.ToArray());
					// The previous frame's sprite is destroyed as the new one replaces it.
					Destroy(frameSprite);
					frameSprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), Vector2.zero);
					frameVideo.sprite = frameSprite;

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
		}
	}
}
