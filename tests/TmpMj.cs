using UnityEngine;
using Xunit;
using Xunit.Abstractions;
public class TmpMj {
	readonly ITestOutputHelper _o; public TmpMj(ITestOutputHelper o) { _o = o; }
	[Fact] public void Probe() {
		Play.Start("master_fever_blue"); Play.Do("press playButton"); Play.Do("wait"); Play.Do("frames 5");
		Play.Do("aim 0"); Play.Do("tap"); Play.Do("frames 150");
		var g = Play.Get<BlueberryGameManager>();
		GameObject b = Object.Instantiate(g.blueberryPrefab);
		_o.WriteLine("1 " + (b.GetComponent<Blueberry>() != null));
		b.transform.position = new Vector3(0, -10, 0);
		b.transform.parent = g.spawnCircle.transform;
		_o.WriteLine("2 " + (b.GetComponent<Blueberry>() != null));
		iTween.ScaleFrom(b, Vector3.zero, 0.5f);
		_o.WriteLine("3 " + (b.GetComponent<Blueberry>() != null) + " " + (b == null) + " " + ((object)b == null));
	}
}
