using UnityEngine;

/// <summary>The widgets of a menu item that its sheet recolours or relabels.</summary>
public class WidgetHelper : MonoBehaviour
{
	public UIWidget[] Widgets;
}
