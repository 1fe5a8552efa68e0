/*
 * Wraps a list of T under the JSON key "data" for serialization.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class ArrayListResult<T>
    {
		public ArrayListResult() { }
		
		
		[JsonPropertyName("data")]
		public IList<T> Data { get; set; }
    }
}
