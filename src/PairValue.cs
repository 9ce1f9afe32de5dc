/// <summary>
/// Holds two values parsed from text split at the first colon; without a colon the whole text goes
/// to a and b is parsed from an empty remainder.
/// </summary>
public abstract class PairValue<TA, TB> {
    protected TA a;
    protected TB b;

    protected PairValue() {}
    protected PairValue(TA _a, TB _b) {
        this.a = _a;
        this.b = _b;
    }

    public void Parse(string str) {
        int tagIndex = str.IndexOf(':');
        if (tagIndex < 0) {
            tagIndex = str.Length;
            str += ':';
        }
        this.a = ValueParse.ParseItem<TA>(str.Substring(0, tagIndex));
        this.b = ValueParse.ParseItem<TB>(str.Substring(tagIndex + 1));
    }
}
