/*
 * Hashes each Animator parameter name once, when the class is first used, so animation code can
 * pass these ints to the Animator instead of hashing the name strings on every call.
 */
using UnityEngine;

/// <summary>
/// Animator parameter hashes, each made from the parameter of the same name.
/// </summary>
public static class AnimParam {
	/// <summary>
	/// Each string must match the controller's parameter name exactly, case included, because only
	/// the hash is compared.
	/// </summary>
	public static readonly int	movedByRMotion	= Animator.StringToHash("movedByRMotion");
	public static readonly int	posY			= Animator.StringToHash("posY");
	public static readonly int	moveX			= Animator.StringToHash("moveX");
	public static readonly int	moveY			= Animator.StringToHash("moveY");
	public static readonly int	velY			= Animator.StringToHash("velY");
	public static readonly int	headPosY		= Animator.StringToHash("headPosY");
	public static readonly int	angY			= Animator.StringToHash("angY");
	public static readonly int	type			= Animator.StringToHash("type");
	public static readonly int	checkType		= Animator.StringToHash("checkType");
	public static readonly int	tJump			= Animator.StringToHash("tJump");
}
