/// <summary>
/// One shared T per type, created by the static constructor on first access.
/// </summary>
public static class Sington<T> where T : new() {
	public static T instance { get; private set; }
	static Sington() {
		instance = new T();
	}
}
