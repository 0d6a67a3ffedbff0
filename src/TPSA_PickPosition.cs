public class TPSA_PickPosition {

	// "Pick" + the name is the animator's bool.
	public enum Position { Down, Middle, Up }
}
