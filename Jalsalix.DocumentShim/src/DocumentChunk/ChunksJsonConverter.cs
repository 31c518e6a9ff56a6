namespace Jalsalix.DocumentShim.DocumentChunk
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Newtonsoft.Json;

	/// <summary>
	/// Writes and reads Chunks as a plain JSON array of Chunk objects
	/// </summary>
	public class ChunksJsonConverter : JsonConverter
	{
		/// <summary>
		/// Copies to an array before serializing so the output is a plain array and the converter
		/// is not called again on the same value.
		/// </summary>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var chunks = new List<Chunk>((Chunks)value);
			serializer.Serialize(writer, chunks.ToArray());
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// JSON null reads as a null Chunks.
			if (reader.TokenType == JsonToken.Null)
			{
				return null;
			}
			var chunks = serializer.Deserialize<Chunk[]>(reader).ToList();
			var tempChunks = new Chunks();
			tempChunks.AddRange(chunks);
			return tempChunks;
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(Chunks);
		}
	}
}
