/*
 * Mock advertisement window: MockADS shows the given text in the MockMsg label, and CancelBtn
 * hides the window.
 */
using UnityEngine;

public class UIMockADS : UIWindow
{
	public UIMockADS()
		: base()
	{
	}

	public override void OnCreate()
	{
		base.OnCreate();
		AddChildComponentMouseClick("CancelBtn", delegate()
		{
			HideWindow(true);
		});
	}

	public void MockADS(string ads)
	{
		GetChildComponent<UILabel>("MockMsg").text = ads;
		ShowWindow();
	}
}
