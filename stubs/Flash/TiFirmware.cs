// Stands in for the maker's Flash library (replacement written for this project): a firmware image read from an Intel HEX file.
namespace Selvinex.Flash
{
	using System;
	using System.Collections.Generic;
	using System.IO;


	/// <summary>
	/// A contiguous run of the image: its target address, and where and how long it is in Data.
	/// </summary>
	public class TiFirmwareSection
	{
		public int Address { get; private set; }
		public int Offset { get; private set; }
		public int Length { get; internal set; }

		internal TiFirmwareSection(int address, int offset) {
			this.Address = address;
			this.Offset = offset;
		}
	}


	/// <summary>
	/// A firmware image from an Intel HEX file: the data records, joined where their addresses
	/// follow on, give the sections; Data holds all sections one after another. The image must
	/// carry a FirmwareBuildInfo block, which names its processor.
	/// </summary>
	public class TiFirmware
	{
		public byte[] Data { get; private set; }
		public int Length { get { return this.Data.Length; } }
		public TiFirmwareSection[] Sections { get; private set; }
		public FirmwareBuildInfo Build { get; private set; }
		public TiProcessor Processor { get; private set; }

		public TiFirmware(string file) {
			List<byte> data = new List<byte>();
			List<TiFirmwareSection> sections = new List<TiFirmwareSection>();
			TiFirmwareSection section = null;
			int upper = 0;
			bool ended = false;

			foreach (string text in File.ReadLines(file)) {
				string line = text.Trim();

				if (line.Length == 0)
					continue;
				if (ended || !line.StartsWith(':'))
					throw new InvalidDataException(String.Format("'{0}' is no Intel HEX file.", file));

				byte[] record = Convert.FromHexString(line.Substring(1));
				int sum = 0;

				foreach (byte b in record)
					sum += b;

				if (record.Length < 5 || record.Length != record[0] + 5 || (sum & 0xFF) != 0)
					throw new InvalidDataException(String.Format("'{0}' has a damaged record: {1}", file, line));

				switch (record[3]) {
					case 0x00:
						int address = upper + ((record[1] << 8) | record[2]);

						if (section == null || section.Address + section.Length != address)
							sections.Add(section = new TiFirmwareSection(address, data.Count));

						data.AddRange(new ArraySegment<byte>(record, 4, record[0]));
						section.Length += record[0];
						break;
					case 0x01:
						ended = true;
						break;
					case 0x02:
						upper = ((record[4] << 8) | record[5]) << 4;
						break;
					case 0x04:
						upper = ((record[4] << 8) | record[5]) << 16;
						break;
					case 0x03:
					case 0x05:
						break;
					default:
						throw new InvalidDataException(String.Format("'{0}' has a record of unknown type: {1}", file, line));
				}
			}

			if (!ended)
				throw new InvalidDataException(String.Format("'{0}' ends without its end-of-file record.", file));

			this.Data = data.ToArray();
			this.Sections = sections.ToArray();

			if (!FirmwareBuildInfo.Find(this.Data, 0, this.Data.Length, out FirmwareBuildInfo build))
				throw new InvalidDataException(String.Format("'{0}' holds no build information.", file));

			this.Build = build;
			this.Processor = new TiProcessor(build.ProcessorType);
		}
	}
}
