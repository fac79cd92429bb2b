/*
 * Pairs a float min and max in one value that Unity can serialize.
 */
using System;

[Serializable]
public struct MinMax {
	public float	min;
	public float	max;
}
