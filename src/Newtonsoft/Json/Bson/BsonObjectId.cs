using System;
using Newtonsoft.Json.Utilities;

namespace Newtonsoft.Json.Bson
{
	/// <summary>
	/// Represents a BSON Oid (object id).
	/// </summary>
	public class BsonObjectId
	{
		/// <summary>
		/// Gets or sets the value of the Oid.
		/// </summary>
		/// <value>The value of the Oid.</value>
		public byte[] Value { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="BsonObjectId"/> class.
		/// </summary>
		/// <param name="value">The Oid value.</param>
		public BsonObjectId(byte[] value)
		{
			ValidationUtils.ArgumentNotNull(value, "value");

			// An ObjectId is exactly 12 bytes. The array is stored without copying, so the
			// caller's later changes show through Value.
			if (value.Length != 12)
				throw new ArgumentException("An ObjectId must be 12 bytes", "value");

			Value = value;
		}
	}
}
