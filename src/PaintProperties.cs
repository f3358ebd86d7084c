/*
 * A part owned and priced like the others that carries a Material.
 */
using UnityEngine;

public class PaintProperties : ItemProperties
{
	public Material Mat;
}
