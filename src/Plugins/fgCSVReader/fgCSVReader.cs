using System.IO;
using System.Text;
using System.Collections.Generic;

public class fgCSVReader
{
	public delegate void ReadLineDelegate(int line_index, List<string> line);
	
	// Use this function to read a file directly
	public static void LoadFromFile(string file_name, ReadLineDelegate line_reader)
	{
		LoadFromString(File.ReadAllText(file_name), line_reader);
	}

	// Use this function if you already have the CSV as a string
	public static void LoadFromString(string file_contents, ReadLineDelegate line_reader)
	{
		// Trimming drops blank lines at either end. The added newline makes the last record end
		// through the separator branch. Empty input still yields one line with a single empty
		// field.
		file_contents = file_contents.Trim() + '\n';
		
		int file_length = file_contents.Length;
		int read_index = 0;
		
		// Current parsed line data
		List<string> line = new List<string>();
		int line_index = 0;
		StringBuilder data = new StringBuilder(string.Empty);
		bool escape_mode = false;
		
		while(read_index < file_length)
		{
			char data_char = file_contents[read_index++];

			// Quote checking
			if(data_char == '"')
			{
				if(!escape_mode)
				{
					// Entering escape mode
					escape_mode = true;
					// The opening quote is not stored. A quote anywhere in an unquoted value also
					// starts escape mode.
					continue;
				}
				else if(read_index == file_length)
				{
					// File end
					escape_mode = false;
				}
				else if(file_contents[read_index] == '"')
				{
					// Double quotes
					data.Append('"');
					
					// Skip the next quote
					read_index++;
				}
				else
				{
					// Leaving escape mode
					escape_mode = false;
				}
			}
			else if(data_char == ',' || data_char == '\n')
			{
				// Separator found
				if(escape_mode)
				{
					// Ignore
					data.Append(data_char);
				}
				else
				{
					// Append current value
					line.Add(data.ToString());
					data.Length = 0;
					
					if(data_char == '\n' || read_index == file_length)
					{
						// Line end
						line_reader(line_index++, line);
						// A fresh list is used for each line because the delegate receives the
						// list itself, so one it keeps is never cleared.
						line = new List<string>();
					}
				}
			}
			else if(data_char != '\r')
			{
				// Standard character
				data.Append(data_char);
			}
		}
	}
}
