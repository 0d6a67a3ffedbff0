/// <summary>
/// How a weapon fires; the example's rifle and knife use Raycast.
/// </summary>
public class TPSA_FireType {

	public enum Type { Raycast, Physics, Trajectory }
}
