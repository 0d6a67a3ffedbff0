public class TPSA_Jump {

	// The names are the animator's bools.
	public enum Type { JumpOver, StepUp, JumpWall }
}
