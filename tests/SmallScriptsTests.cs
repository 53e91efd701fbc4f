using UnityEngine;
using Xunit;

[Collection("engine")]
public class SmallScriptsTests
{
	[Fact]
	public void Spin_TurnsTwoDegreesEveryHalfSecond()
	{
		Host.Reset();
		spin s = null;
		Host.Build(() => s = new GameObject("spinner").AddComponent<spin>());
		Host.Frames(6, 0.3f);
		Assert.Equal(6f, s.transform.eulerAngles.y, 3);
	}
}
