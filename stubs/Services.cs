// Stand-ins for the ad, analytics, image-effect and tween plug-ins: plain, with the members the game calls.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityAndroid {
	// Mobilecore ads: no interstitial is ever ready and the back key is never taken.
	public class MobilecoreAndroid {
		public MobilecoreAndroid(string devHash, int logLevel, GameObject listener, string[] adUnits) {
		}

		public bool OnBackPressed() => false;
		public bool isInterstitialReady() => false;
		public void ShowInterstitial() => Debug.Log("Mobilecore: interstitial shown");
	}
}

namespace UnityEngine.Advertisements {
	// Unity Ads: never ready.
	public static class Advertisement {
		public static bool IsReady() => false;
		public static void Show() => Debug.Log("Unity Ads: ad shown");
	}
}

namespace UnityEngine.Analytics {
	public static class Analytics {
		public static void CustomEvent(string name, IDictionary<string, object> data) => Debug.Log("Analytics: " + name + " " + string.Join(", ", data.Select(p => p.Key + "=" + p.Value)));
	}
}

namespace UnityStandardAssets.ImageEffects {
	public class EdgeDetection : MonoBehaviour {
	}

	public class Antialiasing : MonoBehaviour {
	}
}

// Takes the target's localScale to the given scale over time, frame by frame, then goes.
public class iTween : MonoBehaviour {
	Vector3 from, to;
	float time, elapsed;

	public static void ScaleTo(GameObject target, Vector3 scale, float time) {
		iTween tween = target.AddComponent<iTween>();
		tween.from = target.transform.localScale;
		tween.to = scale;
		tween.time = time;
	}

	void Update() {
		elapsed += Time.deltaTime;
		transform.localScale = Vector3.Lerp(from, to, elapsed / time);
		if (elapsed >= time)
			Destroy(this);
	}
}
