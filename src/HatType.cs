/// <summary>
/// The hat kinds: none, or the wooly hat.
/// </summary>
public enum HatType {
	none,
	wooly_hat
}
