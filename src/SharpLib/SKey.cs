/*
 * Applies a self-synchronizing byte stream cipher to a range of a copied buffer. Each key byte
 * comes from the top bits of the shifted key, and the key then absorbs the ciphertext byte. The
 * key is passed by ref so that successive calls continue the stream.
 */
namespace SharpLib {
	//-------------------------------------------------------------------------
	// шифрование ключом
	//-------------------------------------------------------------------------
	public class SKey {

		// зашифровать буфер
		public static byte[] Encode( byte[] bufIn, int offset, int size, ref uint key ) {
			// Null, empty or out-of-range input is returned unchanged and the key is not advanced.
			if ( bufIn == null || bufIn.Length == 0 || size == 0 ) {
				return bufIn;
			}

			if ( offset + size > bufIn.Length ) {
				return bufIn;
			}

			byte[] bufOut = Mem.Clone(bufIn);

			// шифруем заданный участок
			for ( int i = offset; i < offset + size; i++ ) {
				// The key byte is the top 8 bits of (key<<1)^(key<<4). Key 0x01000000 gives
				// 0x12000000, so 0x12, and a plain 0x12 encrypts to 0x00.
				byte ch = (byte) ( bufIn[i] ^ ( ( key << 1 ) ^ ( key << 4 ) ) >> 24 );
				bufOut[i] = ch;

				// расширение зашифрованных данных
				if ( ch == 0 ) {
					// Zero and 0xFF are remapped only for the key update, so the output keeps the
					// real byte. In the example, 0x00 feeds 0x80, making the key 0x00000080.
					ch |= 0x80;
				}
				else if ( ch == 0xff ) {
					ch &= 0x7F;
				}

				// при генерации ключа учитываются закодированные данные
				key = ( key << 8 ) | ch;
			}
			return bufOut;
		}

		// зашифровать буфер
		public static byte[] Encode( byte[] bufIn, ref uint key ) {
			return Encode( bufIn, 0, bufIn.Length, ref key );
		}

		// дешифровать буфер
		public static byte[] Decode( byte[] bufIn, int offset, int size, ref uint key ) {
			if ( bufIn == null || bufIn.Length == 0 || size == 0 ) {
				return bufIn;
			}

			if ( offset + size > bufIn.Length ) {
				return bufIn;
			}

			byte[] bufOut = Mem.Clone(bufIn);

			// дешифруем заданный участок
			for ( int i = offset; i < offset + size; i++ ) {
				// The key byte must be taken before the key update, as in Encode.
				byte m = (byte) ( ( ( key << 1 ) ^ ( key << 4 ) ) >> 24 );
				byte ch = bufIn[i];
				// расширение зашифрованных данных
				if ( ch == 0 ) {
					// The same remapped ciphertext byte that Encode fed must update the key here,
					// or the two keys fall out of step.
					ch |= 0x80;
				}
				else if ( ch == 0xff ) {
					ch &= 0x7F;
				}

				// при генерации ключа учитываются закодированные данные
				key = ( key << 8 ) | ch;

				bufOut[i] = (byte)( bufIn[i] ^ m );
			}
			return bufOut;
		}

		// дешифровать буфер
		public static byte[] Decode( byte[] bufIn, ref uint key ) {
			return Decode( bufIn, 0, bufIn.Length, ref key );
		}
	}
}
