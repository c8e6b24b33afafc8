/*
 * Parses a header of tag-length-value items that wraps an APACS payload, then decodes that payload
 * and reports on it. TLV_parse_container turns the header into a flat singly linked list of
 * TLV_element, which the caller stores in BaseElem. APACS_parse then uses the 0xc0 length item and
 * BaseElem.Length to copy out the payload. It walks the payload's 8-byte bitmap and fills the
 * matching entries of the APACS_elem table. The validate, print, lookup, MTI/STAN accessors and
 * header rebuild all read that shared state, so BaseElem must be set before any of them run.
 */
namespace DnsCheck
{
	using System;
	using System.Text;

	public class TLVstuff
	{
		/// <summary>
		/// Field length kinds. B1 to B12 equal their byte counts and are used directly as fixed
		/// sizes, LVAR and LLVAR mark a 1- or 2-byte big-endian length prefix, and UNKNOWN makes
		/// the parser consume nothing and store nothing.
		/// </summary>
		public enum APACSlen
		{
			UNKNOWN	= 0,
			B1	= 1,
			B2	= 2,
			B3	= 3,
			B4	= 4,
			B5	= 5,
			B6	= 6,
			B7	= 7,
			B8	= 8,
			B9	= 9,
			B10	= 10,
			B11	= 11,
			B12	= 12,
			LVAR	= 13,
			LLVAR	= 14
		}

		/// <summary>
		/// Field numbers, matched against APACS_element Index by APACS_Find_APACS_elem.
		/// </summary>
		public enum APACSfield
		{
			TIME_LOCAL_TRANSACTION	= 12,
			DATE_LOCAL_TRANSACTION	= 13,
			GMT_OFFSET		= 15,
			ACTION_CODE		= 39,
			CAD_MAGEMENT		= 46,
			RANDOM_NUMBER		= 61
		}

		/// <summary>
		/// One parsed item. Children of a constructed item are appended after it in the same list
		/// rather than in a separate tree.
		/// </summary>
		public class TLV_element
		{
			/// <summary>
			/// Kept apart from Tag because the constructed bit (0x20) is tested on the first tag
			/// byte only.
			/// </summary>
			public byte        Tag1stbyte;
			public byte        TagLen;
			/// <summary>
			/// Multi-byte tags are packed big-endian, so bytes 9f 02 give 0x9f02; at most 4 bytes
			/// fit.
			/// </summary>
			public uint        Tag;
			/// <summary>
			/// Counts the first length byte too, so long form 82 01 00 gives LengthLen 3.
			/// </summary>
			public uint        LengthLen;
			public uint        Length;
			public byte []     Value;
			/// <summary>
			/// Null ends the list; TLV_find_tag and TLV_print walk it from any starting element.
			/// </summary>
			public TLV_element nextTLVelem;

			public TLV_element()
			{
			}
		}

		/// <summary>
		/// Table entry: a 1-based field number, its length kind, a label, and the last parsed
		/// value, with null meaning absent. Being a struct, it must be changed through the array
		/// element itself, as APACS_parse does; a copy in a local would be changed instead of the
		/// table.
		/// </summary>
		public struct APACS_element
		{
			int        Index;
			APACSlen   Length;
			string     Name;
			byte []    Value;
		
			public APACS_element(int idx,APACSlen len, string name)
			{
				Index = idx;
				Length = len;
				Name   = name;
				Value  = null;
			}
			public int get(ref int idx, ref APACSlen len, ref string name)
			{
				idx = Index;
				len = Length;
				name = Name;
				return 1;
			}

			/// <summary>
			/// Hands back the stored array itself, not a copy, so writes through the result change
			/// the entry. Returns 1 when a value is present, else 0 with value set to null.
			/// </summary>
			public int getValue(ref byte [] value)
			{
				if(Value != null)
				{
					value = new byte[Value.Length];
					value = Value;
					return 1;
				}
				else
				{
					value = null;
					return 0;
				}
			}

			public int getValueLen()
			{
				if(Value != null)
					return Value.Length;
				return 0;
			}

			/// <summary>
			/// Stores the passed array reference; len does not affect what is kept.
			/// </summary>
			public int setValue(int len, byte [] value)
			{
				Value = new byte[len];
				Value = value;
				return 1;
			}

			public string getName ()
			{
				return  Name;
			}
			public int getIdx ()
			{
				return Index;
			}
			public int initValue()
			{
				Value = null; 
				return 1;
			}
		}

		/// <summary>
		/// The first 64 entries carry Index 1 to 64 in order, which APACS_parse depends on: it
		/// reads position j*8+(7-k) and stores at idx-1. Entries 71, 72 and 128 sit at positions 64
		/// to 66 and are reached only through the search methods. Each instance has its own table.
		/// </summary>
		public APACS_element [ ]APACS_elem = 
			{new APACS_element(1,TLVstuff.APACSlen.B8,"Secondary Message Bit Map"),
			 new APACS_element(2,TLVstuff.APACSlen.LVAR,"Primary Account Number"),
			 new APACS_element(3,TLVstuff.APACSlen.B3,"Processing Code"),
			 new APACS_element(4,TLVstuff.APACSlen.B6,"Amount, transaction"),
			 new APACS_element(5,TLVstuff.APACSlen.UNKNOWN,"Field 5 is unknown"),
			 new APACS_element(6,TLVstuff.APACSlen.UNKNOWN,"Field 6 is unknown"),
			 new APACS_element(7,TLVstuff.APACSlen.UNKNOWN,"Field 7 is unknown"),
			 new APACS_element(8,TLVstuff.APACSlen.B6,"Cashback amount"),
			 new APACS_element(9,TLVstuff.APACSlen.UNKNOWN,"Field 9 is unknown"),
			 new APACS_element(10,TLVstuff.APACSlen.UNKNOWN,"Field 10 is unknown"),
			 new APACS_element(11,TLVstuff.APACSlen.B3,"System Trace Audit Number"),
			 new APACS_element(12,TLVstuff.APACSlen.B3,"Time, local transaction"),
			 new APACS_element(13,TLVstuff.APACSlen.B2,"Date, local transaction"),
			 new APACS_element(14,TLVstuff.APACSlen.B2,"Date, expiration"),
			 new APACS_element(15,TLVstuff.APACSlen.B2,"GMT offset"),
			 new APACS_element(16,TLVstuff.APACSlen.UNKNOWN,"Field 16 is unknown"),
			 new APACS_element(17,TLVstuff.APACSlen.UNKNOWN,"Field 17 is unknown"),
			 new APACS_element(18,TLVstuff.APACSlen.UNKNOWN,"Field 18 is unknown"),
			 new APACS_element(19,TLVstuff.APACSlen.UNKNOWN,"Field 19 is unknown"),
			 new APACS_element(20,TLVstuff.APACSlen.UNKNOWN,"Field 20 is unknown"),
			 new APACS_element(21,TLVstuff.APACSlen.B6,"POS capability code"),
			 new APACS_element(22,TLVstuff.APACSlen.B3,"POS entry mode"),
			 new APACS_element(23,TLVstuff.APACSlen.B2,"Card sequence number"),
			 new APACS_element(24,TLVstuff.APACSlen.B2,"Function Code"),
			 new APACS_element(25,TLVstuff.APACSlen.B2,"Message reason code"),
			 new APACS_element(26,TLVstuff.APACSlen.UNKNOWN,"Field 26 is unknown"),
			 new APACS_element(27,TLVstuff.APACSlen.B3,"Download control"),
			 new APACS_element(28,TLVstuff.APACSlen.B3,"Date, reconciliation"),
			 new APACS_element(29,TLVstuff.APACSlen.B2,"Reconciliation indicator"),
			 new APACS_element(30,TLVstuff.APACSlen.B6,"Amount, original transaction"),
			 new APACS_element(31,TLVstuff.APACSlen.UNKNOWN,"Field 31 is unknown"),
			 new APACS_element(32,TLVstuff.APACSlen.UNKNOWN,"Field 32 is unknown"),
			 new APACS_element(33,TLVstuff.APACSlen.UNKNOWN,"Field 33 is unknown"),
			 new APACS_element(34,TLVstuff.APACSlen.UNKNOWN,"Field 34 is unknown"),
			 new APACS_element(35,TLVstuff.APACSlen.LVAR,"Track 2 data"),
			 new APACS_element(36,TLVstuff.APACSlen.UNKNOWN,"Field 36 is unknown"),
			 new APACS_element(37,TLVstuff.APACSlen.B12,"Retrieval refence number / Batch number"),
			 new APACS_element(38,TLVstuff.APACSlen.B6,"Approval Code"),
			 new APACS_element(39,TLVstuff.APACSlen.B2,"Action Code"),
			 new APACS_element(40,TLVstuff.APACSlen.UNKNOWN,"Field 40 is unknown"),
			 new APACS_element(41,TLVstuff.APACSlen.B8,"Card Accepting Device ID / Terminal Identification"),
			 new APACS_element(42,TLVstuff.APACSlen.UNKNOWN,"Field 42 is unknown"),
			 new APACS_element(43,TLVstuff.APACSlen.UNKNOWN,"Field 43 is unknown"),
			 new APACS_element(44,TLVstuff.APACSlen.LVAR,"Additional Response Data"),
			 new APACS_element(45,TLVstuff.APACSlen.UNKNOWN,"Field 45 is unknown"),
			 new APACS_element(46,TLVstuff.APACSlen.LVAR,"CAD management / Service Quality Data"),
			 new APACS_element(47,TLVstuff.APACSlen.LVAR,"Additional data - national"),
			 new APACS_element(48,TLVstuff.APACSlen.UNKNOWN,"Field 48 is unknown"),
			 new APACS_element(49,TLVstuff.APACSlen.B2,"Currency Code, transaction"),
			 new APACS_element(50,TLVstuff.APACSlen.UNKNOWN,"Field 50 is unknown"),
			 new APACS_element(51,TLVstuff.APACSlen.UNKNOWN,"Field 51 is unknown"),
			 new APACS_element(52,TLVstuff.APACSlen.B8,"PIN Data"),
			 new APACS_element(53,TLVstuff.APACSlen.UNKNOWN,"Field 53 is unknown"),
			 new APACS_element(54,TLVstuff.APACSlen.UNKNOWN,"Field 54 is unknown"),
			 new APACS_element(55,TLVstuff.APACSlen.LLVAR,"ICC System Related Data"),
			 new APACS_element(56,TLVstuff.APACSlen.LVAR,"Original Data Elements"),
			 new APACS_element(57,TLVstuff.APACSlen.UNKNOWN,"Field 57 is unknown"),
			 new APACS_element(58,TLVstuff.APACSlen.UNKNOWN,"Field 58 is unknown"),
			 new APACS_element(59,TLVstuff.APACSlen.UNKNOWN,"Field 59 is unknown"),
			 new APACS_element(60,TLVstuff.APACSlen.LVAR,"PSAM Identifier"),
			 new APACS_element(61,TLVstuff.APACSlen.LVAR,"Random Number"),
			 new APACS_element(62,TLVstuff.APACSlen.LVAR,"Merchant Initiative"),
			 new APACS_element(63,TLVstuff.APACSlen.LLVAR,"PSAM Updates"),
			 new APACS_element(64,TLVstuff.APACSlen.B8,"Message Authentication Code"),
			 new APACS_element(71,TLVstuff.APACSlen.B4,"Message Number"),
			 new APACS_element(72,TLVstuff.APACSlen.LLVAR,"Data Record"),
			 new APACS_element(128,TLVstuff.APACSlen.B8,"Message Authentication Code")};


		/// <summary>
		/// Head of the parsed header list. Its Length is taken as the size of the header block that
		/// follows the six leading bytes.
		/// </summary>
		public TLV_element BaseElem;

		byte [] APACSclockrequest =
			{0x41,0x36,0x30,0x31,0xe0,0x1b,0xc0,0x02,0x00,0x21,0xc1,0x04,0x30,0x38,0x30,0x34,
			 0xc2,0x02,0x08,0x52,0xcb,0x01,0x00,0xcc,0x08,0x30,0x30,0x31,0x30,0x30,0x30,0x30,
			 0x30,0x30,0x38,0x30,0x34,0x00,0x00,0x01,0x00,0x00,0x04,0x00,0x00,0x08,0x52,0x12,
			 0x54,0x33,0x00,0x08,0x30,0x30,0x31,0x30,0x30,0x30,0x30,0x30,0x54,0x39,0x00,0x02,
			 0x01,0x10};

		byte [] APACSadvice =
		{0x41,0x36,0x30,0x31,0xe0,0x59,0xc0,0x02,0x01,0x48,0xc1,0x04,0x30,0x32,0x32,0x36,
		 0xc2,0x02,0x02,0x01,0xc3,0x0d,0xa0,0x00,0x00,0x01,0x20,0x81,0x11,0x00,0x02,0x00,
		 0x01,0x24,0xfb,0xc4,0x03,0x03,0x99,0x74,0xc5,0x01,0x03,0xc6,0x10,0xa4,0xfd,0x5b,
		 0x44,0x5d,0x4f,0xb6,0x8c,0x80,0x4f,0x07,0x4c,0x3b,0xc3,0xbb,0xb1,0xc7,0x01,0x03,
		 0xcc,0x08,0x30,0x30,0x31,0x32,0x31,0x33,0x30,0x38,0xcd,0x08,0x30,0x30,0x30,0x32,
		 0x31,0x33,0x30,0x38,0xd1,0x03,0x03,0x99,0x73,0xd2,0x04,0x30,0x31,0x30,0x36,0xbc,
		 0x64,0xcd,0x27,0x91,0xc1,0x97,0x07,0x5b,0xe5,0x33,0x22,0x02,0xce,0xbf,0x6d,0x85,
	       	 0x11,0xa3,0x9b,0x58,0xe6,0xdc,0x80,0xda,0xe9,0xdd,0x8b,0xff,0x13,0x39,0x71,0xac,
	       	 0xdc,0x7c,0x5e,0x85,0xdc,0xcc,0x3c,0xbe,0x50,0x4a,0x8a,0xa1,0x54,0x91,0x05,0xf9,
	       	 0x27,0xe5,0xe6,0x00,0xa0,0xa0,0xcc,0xee,0xec,0xb5,0x48,0x1f,0x41,0x54,0x4a,0xfc,
	       	 0x4d,0x89,0xb0,0x95,0x7c,0x3e,0x6d,0xe2,0x99,0xbc,0x7a,0x63,0x24,0x9c,0x98,0x71,
	       	 0xa5,0xaf,0x5b,0xce,0xfb,0xc6,0x6b,0x9a,0x50,0xac,0xdf,0xbd,0xff,0x84,0x4a,0x02,
	       	 0x51,0xdb,0xc3,0x87,0x73,0x2a,0x82,0x3b,0x5b,0x47,0x6f,0x12,0x94,0x5b,0xc8,0xc6,
	       	 0x33,0xbb,0xe5,0x6c,0xe1,0xfd,0x32,0x22,0x4e,0x08,0xbe,0x94,0xfe,0xf4,0x7e,0x8c,
	       	 0xcf,0x41,0xda,0x8c,0xc4,0x0a,0xd2,0x34,0x3a,0xda,0x09,0xf9,0xa5,0x72,0x3e,0xe2,
	       	 0x0a,0xf8,0x73,0x50,0x08,0xb9,0x32,0x0c,0xb0,0x66,0x60,0x5f,0x30,0x70,0x05,0x4f,
	       	 0x44,0xae,0x1b,0x20,0xc3,0xef,0x10,0x4b,0x31,0xfb,0xce,0x66,0x13,0xe8,0x37,0xee,
	       	 0xc5,0xc1,0x04,0xf4,0x8e,0xa3,0x48,0x6a,0x58,0xdf,0xde,0x6c,0x4f,0x27,0x64,0x30,
	       	 0x68,0x8f,0x2d,0x85,0x36,0x29,0x66,0xb2,0x9f,0xfe,0xd6,0x0a,0x5f,0x35,0xc1,0x6d,
	       	 0xa6,0xe4,0x65,0x57,0x31,0xf6,0x75,0xaa,0xb4,0xca,0xc2,0x70,0x2c,0xf1,0x57,0x22,
	       	 0xfe,0x96,0x3f,0x1a,0xa1,0x8d,0xa1,0x4b,0x73,0x14,0x83,0xd5,0x59,0xae,0x64,0x07,
	       	 0xb1,0x8f,0x93,0x4d,0xdd,0xc0,0x7a,0xd4,0x5c,0xfb,0x9e,0x5e,0x1c,0xc3,0x88,0x58,
	       	 0xa5,0xad,0x5a,0x05,0x01,0xc1,0x9d,0x51,0xd8,0x0e,0x43,0x29,0x8e,0x85,0x30,0x68,
	       	 0x81,0x4c,0x92,0xc4,0x93,0x81,0xb4,0xc1,0x32,0x04,0x0f,0x1a,0x31,0xd4,0x71,0x93,
	       	 0x9e,0xaa,0x90,0xf9,0xfa,0x5b,0x21,0x38,0x8e,0xbd,0x18,0xb6,0xa8,0xb6,0x24,0x51,
	       	 0x7f,0x0c,0x6b,0xd0,0x3c,0x7e,0x84,0x99,0xe0,0x89,0x4e,0x5f,0x98,0x2d,0x8e,0x28,
	       	 0x10,0xa1,0x3b,0xe5,0x51,0x07,0xf6,0x25,0x42,0xd1,0x5f,0x67,0xf5,0x97,0xcf};

		byte [] APACSadvice_response = 
			{0x41,0x36,0x30,0x31,0xe0,0x36,0xc0,0x02,0x00,0x85,0xc1,0x04,0x30,0x32,0x33,0x36,
			 0xc3,0x0d,0xa0,0x00,0x00,0x01,0x20,0x81,0x11,0x00,0x02,0x00,0x00,0x02,0x1c,0xc4,
			 0x03,0x00,0x06,0x89,0xc8,0x02,0x00,0x01,0xcc,0x08,0x30,0x30,0x31,0x39,0x30,0x30,
			 0x39,0x35,0xcd,0x08,0x30,0x30,0x39,0x39,0x30,0x30,0x39,0x35,0x30,0x32,0x33,0x36,
			 0x00,0x3a,0x00,0x18,0x02,0x94,0x00,0x18,0x00,0x06,0x89,0x13,0x04,0x00,0x02,0x23,
			 0x00,0x01,0x09,0x02,0x23,0x00,0x00,0x80,0x00,0x30,0x30,0x39,0x39,0x30,0x30,0x39,
			 0x35,0x35,0x41,0x35,0x00,0x10,0x44,0x41,0x4e,0x4b,0x4f,0x52,0x54,0x20,0x20,0x20,
			 0x20,0x20,0x20,0x20,0x20,0x20,0x54,0x31,0x00,0x02,0x30,0x30,0x41,0x34,0x00,0x10,
			 0x44,0x41,0x4e,0x4b,0x4f,0x52,0x54,0x20,0x20,0x20,0x20,0x20,0x20,0x20,0x20,0x20,
			 0x41,0x33,0x00,0x03,0x30,0x30,0x31,0x12,0x54,0x33,0x00,0x08,0x30,0x30,0x31,0x39,
			 0x30,0x30,0x39,0x35,0x54,0x39,0x00,0x02,0x41,0x16,0x0d,0xa0,0x00,0x00,0x01,0x20,
			 0x81,0x11,0x00,0x02,0x00,0x00,0x02,0x1c,0x08,0x3d,0xea,0x67,0xe7,0x95,0x96,0x53,
			 0x48};

		/// <summary>
		/// Methods that check BaseElem return 0 until a list is assigned.
		/// </summary>
		public TLVstuff()
		{
			BaseElem = null;
		}

		/// <summary>
		/// Copies the payload into APACS_message and returns the length from tag 0xc0, read
		/// big-endian (00 40 gives 64). Copying starts 10+BaseElem.Length bytes in and stops before
		/// 6+BaseElem.Length+length, so length−4 bytes are copied. The four bytes just after the
		/// header block are skipped.
		/// </summary>
		public int APACS_message_from_A60 (byte [] allmessage,ref byte [] APACS_message)
		{
			int Raw_message_len=0;
			int i,j;
			TLV_element tmpelem = BaseElem;

			// When 0xc0 is absent the length stays 0 and nothing is copied.
			if(TLV_find_tag(192,ref tmpelem) == 1)
				Raw_message_len = (tmpelem.Value[0] << 8) + tmpelem.Value[1];

			for(i=(int)BaseElem.Length,j=10+i;j<Raw_message_len+6+i;j++)
			{
				APACS_message[j-10-i] = allmessage[j];
			}
			

			return Raw_message_len;
		}

		/// <summary>
		/// Decodes the payload's primary bitmap and fixed or variable fields into APACS_elem,
		/// walking bits from the most significant down. For example, first bitmap byte 0x70 selects
		/// fields 2, 3 and 4. That reads a 1-byte length then that many bytes, then 3 bytes, then 6
		/// bytes. The result is 0 whatever is found.
		/// </summary>
		public int APACS_parse(byte [] allmessage)
		{
			int APACS_idx = 0;
			byte [] flds;
			// Sized for the largest length a two-byte 0xc0 value can express.
			byte [] APACS_message =new byte [65535];
			byte [] APACS_bitmap = new byte[8];

			APACS_message_from_A60(allmessage,ref APACS_message);

			for(int j=0;j<8;j++)
				APACS_bitmap[j] = APACS_message[j];

			// Clears values from a previous parse so only fields present in this message report a
			// value.
			for(int i=0;i<64;i++)
				APACS_elem[i].initValue();

			APACS_idx = 8;
			flds = null;
			for(int j=0;j<8;j++)
			{
				for(int k=7;k>=0;k--)
				{
					// Bit k of byte j stands for field j*8+(7-k)+1, so 0x80 in byte 0 is field 1
					// and 0x01 in byte 7 is field 64.
					if((((APACS_bitmap[j]) >> k) & 1) == 1)
					{
						int idx=0;
						APACSlen len = APACSlen.UNKNOWN;
						string name="";

						APACS_elem[j*8+ (7 - k)].get(ref idx,ref len,ref name);

						// LVAR and LLVAR read their prefix at APACS_idx and step past it before
						// the value is copied.
						if(len == APACSlen.LVAR)
						{
							flds = new byte[APACS_message[APACS_idx]];
							APACS_idx++;
						}
						else if (len == APACSlen.LLVAR)
						{
							flds = new byte[(APACS_message[APACS_idx]<<8)+
								APACS_message[APACS_idx+1]];
							APACS_idx += 2;
						}
						else if (len != APACSlen.UNKNOWN)
						{
							flds = new byte[(int)len];
						}
						// UNKNOWN fields advance neither the offset nor the stored value.
						if(len != APACSlen.UNKNOWN)
						{
							for(int i=0;i<flds.Length;i++)
							{
								flds[i] = APACS_message[APACS_idx + i];
							}
							APACS_idx += flds.Length;
							APACS_elem[idx-1].setValue(flds.Length,flds);
						}
					}
				}
			}
			
			return 0;
		}
		/// <summary>
		/// Linear search by field number, returning the table position or -1; field 71 gives 64.
		/// </summary>
		public int APACS_Find_APACS_elem(int fieldidx)
		{
			
			for (int i = 0; i < APACS_elem.Length; i++)
			{
				if (APACS_elem[i].getIdx() == fieldidx)
				{
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// Returns -1 both when the field is not in the table and when it holds no value, so the
		/// two cases cannot be told apart.
		/// </summary>
		public int APACS_Find_APACS_elem_and_getValue(int fieldidx,ref byte [] val)
		{
			
			for (int i = 0; i < APACS_elem.Length; i++)
			{
				if (APACS_elem[i].getIdx() == fieldidx)
				{
					APACS_elem[i].getValue(ref val);
					if(val == null)				
						return -1;
					else
						return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Builds a readable date/time string from a parsed response and returns 1, or returns 0 at
		/// the first missing piece. DateTimeGmt is untouched if the action code check fails and
		/// partly filled if a later step fails. Date 12 31, time 14 05 09 and offset 04 08 give
		/// "12/31 14:05:09 GMT 0408 Summer".
		/// </summary>
		public int APACS_Time_Response_validate(ref string DateTimeGmt)
		{
			int ret;
			byte [] value = null;
	
			/* Check if action code is positive */
			if((ret = APACS_Find_APACS_elem((int)APACSfield.ACTION_CODE)) == -1)
				return 0;
			APACS_elem[ret].getValue(ref value);
			if(value == null)
				return 0;
			// Action code bytes must be 0x80 then 0x00.
			if(((value[0]<<8) + value[1]) != 0x8000)
				return 0;

			/* Check date */
			if((ret = APACS_Find_APACS_elem((int)APACSfield.DATE_LOCAL_TRANSACTION)) == -1)
				return 0;
			APACS_elem[ret].getValue(ref value);
			if(value == null)
				return 0;
			// Bytes are printed as two hex digits each, so packed decimal digits read as written.
			DateTimeGmt = string.Format("{0:x2}/{1:x2} ",value[0],value[1]);

			/* Check time */
			if((ret = APACS_Find_APACS_elem((int)APACSfield.TIME_LOCAL_TRANSACTION)) == -1)
				return 0;
			APACS_elem[ret].getValue(ref value);
			if(value == null)
				return 0;
			DateTimeGmt += string.Format("{0:x2}:{1:x2}:{2:x2} ",value[0],value[1],value[2]);

			/* Check GMT + Summer / Winter */
			if((ret = APACS_Find_APACS_elem((int)APACSfield.GMT_OFFSET)) == -1)
				return 0;
			APACS_elem[ret].getValue(ref value);
			if(value == null)
				return 0;
			DateTimeGmt += string.Format("GMT {0:x2}{1:x2} ",value[0],value[1]);

			// Only the byte pairs 04 08 and 02 04 are named; any other offset gets a fallback
			// word.
			if((value[0]==4)&&(value[1]==8))
				DateTimeGmt += "Summer";
			else
				if((value[0]==2)&&(value[1]==4))
				DateTimeGmt += "Winter";
			else
				DateTimeGmt += "Unknown offset";
			
			return 1;
		}
		/// <summary>
		/// One line per table entry with a value. Length shows the enum number, so LVAR prints 13
		/// rather than the value's byte count.
		/// </summary>
		public string APACS_elem_prt ()
		{
			string retstr="";
			int i = 0;
			APACSlen len = APACSlen.UNKNOWN;
			string name = "";

			for(int j=0;j<APACS_elem.Length;j++)
			{
				APACS_elem[j].get(ref i,ref len,ref name);
				if(APACS_elem[j].getValueLen() != 0)
				{
					byte [] value = new byte[APACS_elem[j].getValueLen()];
					APACS_elem[j].getValue(ref value);
					retstr += string.Format("cnt={0} Index:{1:d3} Length:{2:d2} Name:",j,i,(int)len)+ name + " Value: ";
					for(int k=0;k < value.Length;k++)
						retstr+=string.Format("{0:x2} ",value[k]);
					retstr += "\n";
				}
			}
			return retstr;
		}
		
		/// <summary>
		/// Bit numbers run 1 to 64, most significant bit first. Bit 10 gives byteidx 1 and bitidx
		/// 6, the 0x40 bit; numbers above 64 return false.
		/// </summary>
		public bool APACS_Is_Bit_In_BitMap(byte [] Bitmap,int bitnumber)
		{
			if(bitnumber > 64)
				return false;
			int byteidx = ((bitnumber-1) % 64)/8;
			int bitidx =  7 - ((bitnumber-1) % 8);

			return (((Bitmap[byteidx]>>bitidx)&1) == 1);

		}

		/// <summary>
		/// Formats hdsize bytes as rows of 16 with hex and decimal offsets, hex bytes with "- "
		/// between the 8th and 9th, and a text column. The text column for a row is held in ph and
		/// written at the start of the next row or at the end.
		/// </summary>
		public string HexDump(byte [] hd,int hdsize)
		{
			int i;
			string ph;
			string pc,pd;
			// Convert.ToChar maps a byte to the char with the same code, so bytes in the Latin-1
			// range can match the accented letters here; bytes whose char is not in this set show
			// as '.'.
			string s = "ABCDEFGHIJKLMNOPQRSTUVXYZÆØÅabcdefghijklmnopqrstuvxyzæøå 0123456789";

			ph = "   ";

			pc = string.Format("HexDump Size={0} - 0x{1:x04}\n",hdsize,hdsize); 
			pc = pc + "HexCnt  Dec     0  1  2  3  4  5  6  7  -  8  9  A  B  C  D  E  F";

			for(i = 0;i<hdsize;i++)
			{
				if((i % 16) == 0)
				{

					// The first pass writes the initial three spaces before the first row, ending
					// the header line.
					pc = pc + string.Format("{0}\n{1:x04} - {2:d6}: ",ph,i,i);
					ph = "   ";
				}
				if((i % 16) != 0 && (i % 8)==0  && i != 0)
				{
					pc = pc +"- ";
				}
				pc = pc + string.Format("{0:x02} ",(hd[i]) & 0xff);
			   
				if(s.IndexOf(System.Convert.ToChar(hd[i] & 0xff)) == -1)
				{
					ph = ph + ".";
				}
				else
				{
					ph = ph + System.Convert.ToString(System.Convert.ToChar(hd[i]&0xff));
				}

			}
			
			pd = "                                                                                            ";
		// Pads a short last row so its text column lines up: 5 bytes give (16−5)*3+2 = 35 spaces,
		// the 2 standing in for the separator not printed. A full last row gets no padding.
		pc = pc + pd.Substring(0, (i%16 == 0) ? 0 : (16-i%16)*3 + ((i%16)>7?0:2) ) + ph + "\n";
		
			return pc;

		}

		/// <summary>
		/// Labels are left-aligned to 40 columns but not cut, so longer labels push the value
		/// further right.
		/// </summary>
		public string Tag2Text(uint tag)
		{
			switch(tag)
			{
				case 0xc0: return string.Format("{0,-40}","Length of the following APACS 60 message"); 
				case 0xc1: return string.Format("{0,-40}","Message Type Identifier"); 
				case 0xc2: return string.Format("{0,-40}","Function Code (identical to field 24)"); 
				case 0xc3: return string.Format("{0,-40}","PSAM Identifier (identical to field 60, excl. length)");
				case 0xc4: return string.Format("{0,-40}","Systems Trace Audit Number - STAN or REF");
				case 0xc5: return string.Format("{0,-40}","KEKDATA version (key ver. for encipher KSESDATA)");
				case 0xc6: return string.Format("{0,-40}","[KSESDATA] (enciphered key for APACS 60 message)");
				case 0xc7: return string.Format("{0,-40}","APACS MAC Key version");
				case 0xc8: return string.Format("{0,-40}","Advice Window Size");
				case 0xc9: return string.Format("{0,-40}","Advice Request Flag");
				case 0xca: return string.Format("{0,-40}","Display line for host error message");
				case 0xcb: return string.Format("{0,-40}","Network Connection Type");
				case 0xcc: return string.Format("{0,-40}","MAD Handler ID");
				case 0xcd: return string.Format("{0,-40}","Terminal Identification"); 
				case 0xce: return string.Format("{0,-40}","Proprietary Data (echoed by the host)"); 
				case 0xcf: return string.Format("{0,-40}","Communication interface statistics"); 
				case 0xd1: return string.Format("{0,-40}","Reference STAN"); 
				case 0xd2: return string.Format("{0,-40}","MTI of the original message (0206 or 0226)"); 
				case 0xe0: return string.Format("{0,-40}","APACS 60 header type 0 - length xxx bytes"); 
				case 0xe2: return string.Format("{0,-40}","Host error message"); 
				default:   return string.Format("{0,-40}","Unknown TAG"); 
			}
		}

	        /// <summary>
	        /// Two lowercase hex digits per byte for the first len bytes; 01 24 gives "0124", which
	        /// for packed decimal equals the digits.
	        /// </summary>
	        public string Hex_or_BCD2Str(byte [] val,int len)
		{
			string printval="";
			for(int i=0;i<len;i++)
			{
				printval += string.Format("{0:x2}",val[i]);
			}
			return printval;
		}

		/// <summary>
		/// Chooses a rendering by tag: 0xc0 as a decimal length, text tags decoded as ISO-8859-15,
		/// other known tags as hex, and the 0xe0 container as empty because its children follow it
		/// in the list.
		/// </summary>
		public string FormatTagValue(TLV_element currElem)
		{
			switch(currElem.Tag)
			{
				case 0xc0: 
					if(currElem.Length == 1)
						return string.Format("{0}",(currElem.Value[0]&0xff));
					if(currElem.Length == 2)
						return string.Format("{0}",
							(currElem.Value[0]&0xff)*256+(currElem.Value[1]&0xff));
					// Lengths other than 1 or 2 get a fixed fallback text instead of a number.
					return "Ukendt længde";
				case 0xc1: 
				case 0xca: 
				case 0xcc: 
				case 0xcd: 
				case 0xd2: 
				case 0xe2: 
							System.Text.Encoding enc = System.Text.Encoding.GetEncoding("iso-8859-15");
							return string.Format("{0}",enc.GetString(currElem.Value,0,(int)currElem.Length));
				case 0xc2: 
				case 0xc3: 
				case 0xc4: 
				case 0xc5: 
				case 0xc6: 
				case 0xc7: 
				case 0xc8: 
				case 0xc9: 
				case 0xcb: 
				case 0xce: 
				case 0xcf: 
				case 0xd1: return Hex_or_BCD2Str(currElem.Value,(int)currElem.Length);
				case 0xe0: return "";   
				default:   return "Ukendt";  
			}
		}

		/// <summary>
		/// Walks the list from currElem, one line per element with the label padded to 60 columns.
		/// It stops at the end of the list, at an element without a Value, or after 20 lines.
		/// </summary>
		public string TLV_print(TLV_element currElem)
		{
			TLV_element tmpelem = new TLV_element();
			int i=0;
			string printval="";
			
			tmpelem = currElem;
			while(tmpelem.Value != null && i<20)
			{
				i++;
				printval += string.Format("{0,-60} {1}\n",Tag2Text(tmpelem.Tag),FormatTagValue(tmpelem));
				if(tmpelem.nextTLVelem == null)
					break;
				tmpelem = tmpelem.nextTLVelem;
			}
			return printval;
		}

		/// <summary>
		/// Parses tagbytes from idx into the list, returning 0, or -1 when the length to walk
		/// exceeds the buffer. Bytes e0 04 c0 02 00 40 fill currElem with e0 (Length 4), then
		/// descend into its value and append c0 with value 00 40. currElem is ref and ends on the
		/// last element added, so the caller must keep the list head in another variable. Parsing
		/// returns straight after descending, so bytes after a constructed item at the same level
		/// are not read.
		/// </summary>
		public int TLV_parse_container(byte [] tagbytes,int idx,ref TLV_element currElem)
		{
			uint   len;
			int    base_container=0;

			// A fresh element (TagLen 0) is filled in place and its own Length then bounds the
			// walk. A recursive call on an already parsed container appends new elements after it.
			if(currElem.TagLen == 0)
			{
				len = (uint)tagbytes.Length;
				base_container = 1;
			}
			else
			{
				len = currElem.Length;
				base_container = 0;
			}

			if(len > tagbytes.Length)
				return -1;

			while(idx < len)
			{
				if(base_container == 0)
				{
					currElem.nextTLVelem = new TLV_element();
					currElem = currElem.nextTLVelem;
				}

				TLV_parse_tag(tagbytes,idx,ref currElem);
				idx += currElem.TagLen;

				TLV_parse_length(tagbytes,idx,ref currElem);
				idx += (int)currElem.LengthLen;

				idx += (int)currElem.Length;
			
				// After the first item the bound switches from the buffer size to that item's
				// length.
				if(base_container == 1)
				{
					len = currElem.Length;
					base_container = 0;
				}

				// Descends into the value buffer, so child offsets restart at 0.
				if((currElem.Tag1stbyte & 0x20) == 0x20)
				{
					return TLV_parse_container(currElem.Value,0,ref currElem);
				}
			}

		    return 0;
		}

		/// <summary>
		/// Reads one tag byte, or, when its low five bits are all set, further bytes while the
		/// previous byte has 0x80 set, up to 4 bytes or the buffer end. 5f 81 03 gives 0x5f8103
		/// with TagLen 3; 9f 02 gives 0x9f02 with TagLen 2.
		/// </summary>
		private uint TLV_parse_tag(byte [] tagbytes,int idx,ref TLV_element tlv_elem)
		{
			byte j;

			tlv_elem.Tag1stbyte = tagbytes[idx];
			tlv_elem.Tag = tagbytes[idx];
			tlv_elem.TagLen=1;
			if((tagbytes[idx] & 0x1f) == 0x1f)
			{
				// j == 1 forces the second byte to be read whatever its top bit.
				for(j=1;(j+idx < tagbytes.Length)&&(j == 1 || (tagbytes[j+idx-1] & 0x80) == 0x80)&&(j<4);j++)
				{
					tlv_elem.Tag <<= 8;
					tlv_elem.Tag += tagbytes[j+idx] & 0xffu;
				}
				tlv_elem.TagLen=j;
			}
			return tlv_elem.Tag;
		}

		/// <summary>
		/// Reads a length of 0 to 127 in one byte, or a long form 0x8n followed by n big-endian
		/// bytes. 81 c8 gives 200 with LengthLen 2. It then copies the value into a new array.
		/// </summary>
		private uint TLV_parse_length(byte [] tagbytes, int idx,  ref TLV_element tlv_elem)
		{
			int		    i; 

			tlv_elem.LengthLen = 1;

			tlv_elem.Length = (uint)(tagbytes[idx] & 0x7f);

			if((tagbytes[idx] & 0x80) == 0x80)
			{
				tlv_elem.LengthLen = (uint)(tagbytes[idx] & 0x7f);
				tlv_elem.Length    = 0;
				for(int j=0;j<tlv_elem.LengthLen && idx+j+1 < tagbytes.Length;j++)
				{
					tlv_elem.Length <<= 8;
					tlv_elem.Length += ((uint)tagbytes[idx+j+1] & 0xff);
				}
				tlv_elem.LengthLen++;
			}

			// Clamps Length to the bytes actually left. With a 10-byte buffer, idx 2 and LengthLen
			// 1, a declared 20 becomes 7, so Value never reads past the buffer.
			long available = (long)tagbytes.Length - idx - tlv_elem.LengthLen;
			if(available < 0)
				available = 0;
			if(tlv_elem.Length > available)
				tlv_elem.Length = (uint)available;

			/* Create new byte string for the value, and copy the current value */
			tlv_elem.Value = new byte[tlv_elem.Length]; 
			for(i = idx + (int)tlv_elem.LengthLen; i < idx + tlv_elem.Length+tlv_elem.LengthLen &&
					i < tagbytes.Length;i++)
			{
        			tlv_elem.Value[i - idx - tlv_elem.LengthLen] = tagbytes[i];
			}
			return tlv_elem.Length;
		}
		/// <summary>
		/// On a match the ref argument is left on the matching element and 1 is returned; otherwise
		/// it ends as null and 0 is returned.
		/// </summary>
		public uint TLV_find_tag(uint tag,ref TLV_element tlv_elem)
		{
			while(tlv_elem != null)
			{
				if(tlv_elem.Tag == tag)
					return 1;
				tlv_elem = tlv_elem.nextTLVelem;
			}
			return 0;
		}

		/// <summary>
		/// Rebuilds a message from the list: four fixed bytes, 0xe0, the header length, each
		/// element after BaseElem re-encoded, then the payload copied from origmessage starting
		/// 6+BaseElem.Length bytes in. It returns the total size, or 0 without a list or without
		/// tag 0xc0.
		/// </summary>
		public int build_A60header_from_TLV (byte [] origmessage,ref byte [] build_message)
		{
			int tlvlength=0;
			int msglength=0;
			int j = 0;
			int i = 0;
			TLV_element  tmpelem = new TLV_element();

			if(BaseElem == null)
				return 0;
			
			tmpelem = BaseElem;

			// Items c0 with 2 value bytes and c1 with 4 give (1+1+2)+(1+1+4) = 10. This sum
			// matches the bytes written below only when every element has one-byte tag and length
			// fields.
			while(tmpelem.nextTLVelem != null)
			{
				tmpelem = tmpelem.nextTLVelem;
				tlvlength += (int)tmpelem.TagLen + (int)tmpelem.LengthLen + (int)tmpelem.Length;
			}
			
			tmpelem = BaseElem;

			if(TLV_find_tag(192,ref tmpelem) == 1)
				msglength += (tmpelem.Value[0] << 8) + tmpelem.Value[1];
			else
				return 0;

			build_message = new byte[tlvlength+msglength+6];
			build_message[0] = 0x41;
			build_message[1] = 0x36;
			build_message[2] = 0x30;
			build_message[3] = 0x31;
			build_message[4] = 0xe0;
			// Only the low 8 bits of the header length fit in this byte.
			build_message[5] = (byte)(tlvlength & 0xff);
			i = 6;

			tmpelem = BaseElem;

			while(tmpelem.nextTLVelem != null)
			{
				tmpelem = tmpelem.nextTLVelem;
				// Writes one tag byte and one length byte, the low 8 bits of each, then Length
				// value bytes.
				build_message[i++] = (byte)(tmpelem.Tag & 0xff);
				build_message[i++] = (byte)(tmpelem.Length & 0xff);
				for(j=0;j<tmpelem.Length;j++)
				{
					build_message[i++] = tmpelem.Value[j];
				}
			}
			for(j=0;j<msglength;j++)
			{
				build_message[i++] = origmessage[BaseElem.Length + j + 6];
			}

			return tlvlength+msglength+6;
		}

		/// <summary>
		/// Replaces the value of tag 0xc1, labelled Message Type Identifier in Tag2Text, with four
		/// ASCII digits; 226 becomes '0','2','2','6'. Length is not touched, so the rebuilt header
		/// copies Length bytes of this new value. Returns 0 when there is no list or no such tag.
		/// </summary>
		public int SetMTI(int mti)
		{
			TLV_element tmpelem = new TLV_element();
		
			if(BaseElem == null)
				return 0;
			tmpelem = BaseElem;
		
			if(TLV_find_tag(193,ref tmpelem) == 0)
				return 0;

			byte [] tmpval = new byte[4];
			tmpval[0] = (byte)((mti /1000) + 0x30);
			tmpval[1] = (byte)(((mti%1000)/100) + 0x30);
			tmpval[2] = (byte)(((mti%100)/10) + 0x30);
			tmpval[3] = (byte)((mti%10) + 0x30);

			tmpelem.Value = tmpval;
			return 1;

		}

		/// <summary>
		/// Reads the four ASCII digits of tag 0xc1 as a number and flags the listed MTIs through
		/// have_repeat. Returns 0 when there is no list or no such tag.
		/// </summary>
		public int GetMTI(ref bool have_repeat)
		{
			int ret=0;
			char [] tmp= new char[8];
			have_repeat = false;
		
			TLV_element tmpelem = new TLV_element();
		
			if(BaseElem == null)
				return ret;
			tmpelem = BaseElem;
		
			if(TLV_find_tag(193,ref tmpelem) == 0)
				return ret;

			
			byte [] tmpval = tmpelem.Value;
			for(int i = 0;i < 4;i++)
				tmp[i] = System.Convert.ToChar(tmpval[i]);
			// Leading zeros drop out, so "0226" becomes 226, which is why the cases have three
			// digits; a non-digit byte makes Convert.ToInt32 throw FormatException.
			ret = System.Convert.ToInt32(string.Format("{0}{1}{2}{3}",

			tmp[0],tmp[1],tmp[2],tmp[3]));

			switch(ret)
			{
				case 106:
				case 126:
				case 206:
				case 226:
				case 426:
				case 624:
				case 804:
					have_repeat = true;
					break;
			}

			return ret;

		}

		/// <summary>
		/// Turns the three packed-decimal bytes of tag 0xc4 into a six-digit number; 01 23 45 gives
		/// 12345. A missing tag also returns 0, the same as a STAN of zero.
		/// </summary>
		public int GetSTAN()
		{
			int ret=0;
		
			TLV_element tmpelem = new TLV_element();
		
			if(BaseElem == null)
				return ret;
			tmpelem = BaseElem;
		
			if(TLV_find_tag(196,ref tmpelem) == 0)
				return ret;

			byte [] tmpval = tmpelem.Value;

			ret = 	((((tmpval[0] & 0xf0)>>4))*100000) +
					(((tmpval[0] & 0x0f))    *10000) +
					(((tmpval[1] & 0xf0)>>4))*1000 +
					(((tmpval[1] & 0x0f))    *100) +
					(((tmpval[2] & 0xf0)>>4))*10 +
					(((tmpval[2] & 0x0f))); 
			return ret;
		}

		/// <summary>
		/// Same decoding as GetSTAN for tag 0xd1, labelled Reference STAN in Tag2Text.
		/// </summary>
		public int GetSTAN_D1()
		{
			int ret=0;
		
			TLV_element tmpelem = new TLV_element();
		
			if(BaseElem == null)
				return ret;
			tmpelem = BaseElem;
		
			if(TLV_find_tag(209,ref tmpelem) == 0)
				return ret;

			byte [] tmpval = tmpelem.Value;

			ret = 	((((tmpval[0] & 0xf0)>>4))*100000) +
					(((tmpval[0] & 0x0f))    *10000) +
					(((tmpval[1] & 0xf0)>>4))*1000 +
					(((tmpval[1] & 0x0f))    *100) +
					(((tmpval[2] & 0xf0)>>4))*10 +
					(((tmpval[2] & 0x0f))); 
			return ret;
		}

		/// <summary>
		/// Same digit conversion as GetMTI for tag 0xd2, without the repeat flag; returns 0 when
		/// the tag is missing.
		/// </summary>
		public int GetOrigMTI()
		{
			int ret=0;
			char [] tmp= new char[8];
		
			TLV_element tmpelem = new TLV_element();
		
			if(BaseElem == null)
				return ret;
			tmpelem = BaseElem;
		
			if(TLV_find_tag(210,ref tmpelem) == 0)
				return ret;
			
			byte [] tmpval = tmpelem.Value;
			for(int i = 0;i < 4;i++)
				tmp[i] = System.Convert.ToChar(tmpval[i]);
			ret = System.Convert.ToInt32(string.Format("{0}{1}{2}{3}",

			tmp[0],tmp[1],tmp[2],tmp[3]));

			return ret;

		}
	}
}
