namespace LordaLin.Imms.Client;

internal sealed class FormContentBuilder
{
    /// <summary>
    /// Pairs keep their insertion order and duplicates, and FormUrlEncodedContent emits them in
    /// that order.
    /// </summary>
    private readonly KeyValueArgs args = new KeyValueArgs();

    /// <summary>
    /// Add a key-value pair to the generated content.
    /// </summary>
    /// <param name="key">Parameter name.</param>
    /// <param name="value">Parameter value.</param>
    /// <returns></returns>
    public FormContentBuilder Add<T>(string key, T value)
    {
        args.Add(key, value);
        return this;
    }

    /// <summary>
    /// Generate <see cref="FormUrlEncodedContent"/>.
    /// </summary>
    /// <returns></returns>
    public FormUrlEncodedContent ToContent() => new FormUrlEncodedContent(args.List);
}
