using UnityEngine;

/// <summary>
/// An obstacle the player can vault; JumpType names the move.
/// </summary>
public class TPSA_JumpObject : MonoBehaviour {

	public TPSA_Jump.Type JumpType;
}
