/// <summary>
/// Adds up elapsed time and returns true once per span while keeping the remainder; with span 1,
/// steps of 0.6 give false, then true with 0.2 left.
/// </summary>
public class EverySpan {
    public readonly float span;

    public EverySpan(float every) {
        span = every;
    }

    public float value { get; private set; }

    public bool Check(float deltaTime) {
        value += deltaTime;
        if (value < span) {
            return false;
        }
        value -= span;
        return true;
    }
}
