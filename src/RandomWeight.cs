/// <summary>
/// A target paired with an integer weight, parsed from target:weight text.
/// </summary>
public class RandomWeight<T> : PairValue<T, int> {
    public RandomWeight() {}
    public RandomWeight(T _target, int _weight) : base(_target, _weight) {}
    public T target => this.a;
    public int weight => this.b;
}
