/*
 * Stores named colors and named sets of nine colors as OpenCvSharp Scalars, and saves and loads
 * them in binary form. ColorList and SideState find entries by name with a linear search. Their
 * Set updates a matching entry or appends a new one. Serialize writes a count and then each entry,
 * and Deserialize clears the list and reads entries back in that same order, so the two must stay
 * in step. OldDeserialize reads a second layout that has fixed-size filler blocks around each
 * value.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace WebcamApp
{
	public class CubeColor
	{
		public string name;
		public OpenCvSharp.Scalar color;

		public CubeColor() { }

		public CubeColor(string nm, OpenCvSharp.Scalar cr)
		{
			name = nm;
			color = cr;
		}

		/// <summary>
		/// Packs the first three channels into the low 24 bits: Val0 goes to bits 16–23, Val1 to
		/// bits 8–15 and Val2 to bits 0–7, so Scalar(255,128,0) gives 0xFF8000. Val3 and any
		/// fraction are dropped. The setter reverses this and leaves Val3 at 0.
		/// </summary>
		public int color32
		{
			get
			{
				// ARGB 32비트 정수로 변환 (int)
				return (int)color.Val0 << 16 | (int)color.Val1 << 8 | (int)color.Val2;
			}
			set
			{
				// ARGB 32비트 정수를 Scalar로 변환
				color = new OpenCvSharp.Scalar((value & 0xff0000) >> 16, (value & 0x00ff00) >> 8, (value & 0x0000ff));
			}
		}

		/// <summary>
		/// Writes the name as a length-prefixed string, then the packed int. Deserialize reads them
		/// in the same order.
		/// </summary>
		public void Serialize(BinaryWriter bw)
		{
			bw.Write(name);
			bw.Write(color32);
		}

		public void Deserialize(BinaryReader br)
		{
			name = br.ReadString();
			color32 = br.ReadInt32();
		}
	}

	public class ColorList
	{
		/// <summary>
		/// Exposes the live list, so changes made by callers affect what Serialize writes.
		/// </summary>
		public List<CubeColor> Data { get { return vData; } }

		List<CubeColor> vData = new List<CubeColor>();

		/// <summary>
		/// Names match exactly. An existing name is overwritten in place, so names added only
		/// through Set stay unique.
		/// </summary>
		public void Set(string name, OpenCvSharp.Scalar color)
		{
			var v = vData.Find(n => n.name == name);
			if (v != null)
			{
				v.color = color;
				return;
			}

			vData.Add(new CubeColor(name, color));
		}

		/// <summary>
		/// An unknown name yields a default, all-zero Scalar.
		/// </summary>
		public OpenCvSharp.Scalar Get(string name)
		{
			var v = vData.Find(n => n.name == name);
			if (v != null)
			{
				return v.color;
			}

			return new OpenCvSharp.Scalar();
		}

		/// <summary>
		/// Only the count, each name and each packed color are kept. Every skipped byte count must
		/// match the stream exactly, or all later reads are misaligned.
		/// </summary>
		public void OldDeserialize(BinaryReader br)
		{
			vData.Clear();

			// 기본 헤더
			br.ReadBytes(18); // name
			br.ReadString(); // type
			br.ReadInt32(); // 184379260
			br.ReadString(); // version
			br.ReadInt16();
			int nCount = br.ReadInt32(); // 186
			br.ReadBytes(5);

			// 컬러 데이타
			for (int i = 0; i < nCount; ++i)
			{
				br.ReadBytes(18); // name
				string name = br.ReadString(); // CSwatch
				br.ReadBytes(5);

				br.ReadBytes(18); // color
				br.ReadString(); // type
				br.ReadInt32(); // 6485840
				br.ReadString(); // version
				br.ReadInt16();
				int color = br.ReadInt32(); // 33
				br.ReadBytes(5);

				// 결과 등록
				var entry = new CubeColor();
				entry.name = name;
				entry.color32 = color;
				vData.Add(entry);
			}
		}

		/// <summary>
		/// Writes an Int32 count followed by each entry's own record.
		/// </summary>
		public void Serialize(BinaryWriter bw)
		{
			bw.Write(vData.Count);
			foreach (var entry in vData)
			{
				entry.Serialize(bw);
			}
		}

		public void Deserialize(BinaryReader br)
		{
			vData.Clear();
			int nCount = br.ReadInt32();

			for (int i = 0; i < nCount; ++i)
			{
				var entry = new CubeColor();
				entry.Deserialize(br);
				vData.Add(entry);
			}
		}
	}

	/// <summary>
	/// BlockSize fixes both the array length and the number of ints written for each entry.
	/// </summary>
	public class SideColor
	{
		public const int BlockSize = 9;
		public string name;
		public OpenCvSharp.Scalar[] colors = new OpenCvSharp.Scalar[BlockSize];

		/// <summary>
		/// The getter builds a new array on each call, using CubeColor.color32's packing. The
		/// setter converts only value.Length entries and leaves later colors unchanged.
		/// </summary>
		public int[] colors32
		{
			get
			{
				// ARGB 32비트 정수로 변환 (int)
				var v = new int[BlockSize];
				for (int i = 0; i < BlockSize; ++i)
				{
					v[i] = (int)colors[i].Val0 << 16 | (int)colors[i].Val1 << 8 | (int)colors[i].Val2;
				}
				return v;
			}
			set
			{
				// ARGB 32비트 정수를 Scalar로 변환
				for (int i = 0; i < value.Length; ++i)
				{
					colors[i] = new OpenCvSharp.Scalar((value[i] & 0xff0000) >> 16, (value[i] & 0x00ff00) >> 8, (value[i] & 0x0000ff));
				}
			}
		}

		public SideColor() { }

		public SideColor(string key, OpenCvSharp.Scalar[] color)
		{
			name = key;
			Copy(color);
		}

		/// <summary>
		/// Copies element by element, so this object keeps its own array. The source needs at least
		/// BlockSize elements.
		/// </summary>
		public void Copy(OpenCvSharp.Scalar[] color)
		{
			for (int i = 0; i < BlockSize; i++)
			{
				colors[i] = color[i];
			}
		}

		public void Serialize(BinaryWriter bw)
		{
			bw.Write(name);
			foreach (var v in colors32)
			{
				bw.Write(v);
			}
		}

		public void Deserialize(BinaryReader br)
		{
			name = br.ReadString();
			// colors32.Length is always BlockSize, so exactly nine ints are read, matching
			// Serialize.
			for (int i = 0; i < colors32.Length; ++i)
			{
				int v = br.ReadInt32();
				colors[i] = new OpenCvSharp.Scalar((v & 0xff0000) >> 16, (v & 0x00ff00) >> 8, (v & 0x0000ff));
			}
		}
	}

	public class SideState
	{
		public List<SideColor> Data { get { return vData; } }

		List<SideColor> vData = new List<SideColor>();

		/// <summary>
		/// Upserts like ColorList.Set, but copies into the existing array instead of replacing it.
		/// </summary>
		public void Set(string name, OpenCvSharp.Scalar[] colors)
		{
			var v = vData.Find(n => n.name == name);
			if (v != null)
			{
				v.Copy(colors);
				return;
			}

			vData.Add(new SideColor(name, colors));
		}

		/// <summary>
		/// Returns the stored array itself, so writes through it change the entry. Returns null
		/// when the name is absent.
		/// </summary>
		public OpenCvSharp.Scalar[] Get(string name)
		{
			var v = vData.Find(n => n.name == name);
			if (v != null)
			{
				return v.colors;
			}

			return null;
		}

		/// <summary>
		/// Removes only the first match and returns false when no entry has the name.
		/// </summary>
		public bool Del(string name)
		{
			var v = vData.Find(n => n.name == name);
			if (v == null)
			{
				return false;
			}

			vData.Remove(v);
			return true;
		}

		public void OldDeserialize(BinaryReader br)
		{
			vData.Clear();

			// 기본 헤더
			br.ReadBytes(18); // name
			br.ReadString(); // type
			br.ReadInt32(); // 11910924
			br.ReadString(); // version
			br.ReadInt16();
			int nCount = br.ReadInt32(); // 132
			br.ReadBytes(5);

			// 컬러 데이타
			for (int i = 0; i < nCount; ++i)
			{
				br.ReadBytes(18); // name
				string name = br.ReadString(); // CItem
				br.ReadBytes(5);

				br.ReadBytes(18); // datum
				// items says how many packed colors follow. Slots that are not read stay 0 and
				// become zero Scalars through colors32.
				int items = br.ReadInt32(); // 1
				br.ReadByte(); // 1

				var cs = new int[SideColor.BlockSize];
				for (int j = 0; j < items; ++j)
				{
					cs[j] = br.ReadInt32(); // 33
				}

				br.ReadBytes(5);

				// 결과 등록
				var entry = new SideColor();
				entry.name = name;
				entry.colors32 = cs;
				vData.Add(entry);
			}
		}

		public void Serialize(BinaryWriter bw)
		{
			bw.Write(vData.Count);
			foreach (var entry in vData)
			{
				entry.Serialize(bw);
			}
		}

		public void Deserialize(BinaryReader br)
		{
			vData.Clear();
			int nCount = br.ReadInt32();

			for (int i = 0; i < nCount; ++i)
			{
				var entry = new SideColor();
				entry.Deserialize(br);
				vData.Add(entry);
			}
		}
	}

	/// <summary>
	/// Pairs a name with integer x and y values. Because it is a struct, it is copied on
	/// assignment.
	/// </summary>
	public struct CubeCompos
	{
		public string name;
		public int x, y;

		public CubeCompos(string s, int x_, int y_)
		{
			name = s;
			x = x_;
			y = y_;
		}
	};
}
