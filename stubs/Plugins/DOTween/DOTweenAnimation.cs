// Stand-in for DOTween Pro's DOTweenAnimation component (an inspector-configured tween; none is configured here).
using UnityEngine;

namespace DG.Tweening
{
	public class DOTweenAnimation : MonoBehaviour
	{
		public string id = "";
		public bool IsPlaying { get; private set; }

		public void DOPlay() { IsPlaying = true; }
		public void DOPause() { IsPlaying = false; }
		public void DORewind() { IsPlaying = false; }
		public void DOPlayById(string id) { if (id == this.id) DOPlay(); }
	}
}
