using UnityEngine;

/// <summary>A number shown on the menu's panels (amounts, funds).</summary>
public class NumberDisplay : MonoBehaviour
{
}
