using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Globalization;

public class GifExportApp : Application {
    public static void RunDecoder () {
        string[] inputfiles = Directory.GetFiles(Directory.GetCurrentDirectory());

        foreach (string inputfilename in inputfiles) {
            // Lowercasing makes the ".gif" match case-insensitive, and the lowercased name is also
            // what gets opened and used for output names.
            string file = inputfilename.ToLower();

            if (file.EndsWith(".gif")) {
                // Keeps only the part after the last backslash, so the file is opened relative to
                // the current directory.
                while (file.IndexOf('\\') != -1) {
                    int index = file.IndexOf('\\');
                    file = file.Substring(index + 1, file.Length - index - 1);
                }

            DecodeGIF(file);
            }
        }
    }
    public static void DecodeGIF (string filename) {
        Stream imageStreamSource = new FileStream(filename,
        FileMode.Open, FileAccess.Read, FileShare.Read);

        GifBitmapDecoder gifDecoder = new GifBitmapDecoder(imageStreamSource,
        BitmapCreateOptions.PreservePixelFormat,
        BitmapCacheOption.Default);

        // Cuts the name at the first ".gif", giving the output folder and frame prefix, e.g.
        // "run.gif" becomes "run".
        int i = filename.IndexOf(".gif", 0);
        filename = filename.Remove(i);

        for (int j = 0; j < gifDecoder.Frames.Count; ++j)
        {
            BitmapSource bitsmap = gifDecoder.Frames[j];

            FormatConvertedBitmap newFormatedBitmapSource = new FormatConvertedBitmap();

            newFormatedBitmapSource.BeginInit();
            newFormatedBitmapSource.Source = bitsmap;
            newFormatedBitmapSource.DestinationFormat = PixelFormats.Rgb24;
            newFormatedBitmapSource.EndInit();

            string framenumber = j.ToString();

            // Pads to two digits, e.g. 7 gives "07"; 100 and above stay three digits.
            if (framenumber.Length < 2)
            {
                framenumber = "0" + framenumber;
            }

            FileStream stream;
            try
            {
                stream = new FileStream(filename + "//" + filename + "_" + framenumber + ".bmp", FileMode.Create);
            }
            catch (DirectoryNotFoundException) {
                Directory.CreateDirectory(filename);
                stream = new FileStream(filename + "//" + filename + "_" + framenumber + ".bmp", FileMode.Create);
            }

            BmpBitmapEncoder encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(newFormatedBitmapSource));
            encoder.Save(stream);
            stream.Close();

        }

        FileStream timesstream = new FileStream(filename + "//" + filename + "_timing.lua", FileMode.Create);
        // Rereads the stream the decoder was built on, so the helper seeks back into its header.
        List<float> frameDelayTimesInSec = HackyGetFrameTimes(imageStreamSource);

        StreamWriter streamWriter = new StreamWriter(timesstream);
        streamWriter.WriteLine("g_Scale = 1.0");
        for (int j = 0; j < frameDelayTimesInSec.Count; ++j)
        {
            // The invariant culture keeps '.' as the decimal separator that Lua expects.
            streamWriter.WriteLine("g_Frame_" + j.ToString() + " = " + "g_Scale * " + frameDelayTimesInSec[j].ToString(CultureInfo.InvariantCulture));
        }
        streamWriter.Close();
        imageStreamSource.Close();

    }
    static List<float> HackyGetFrameTimes(Stream imageStreamSource) {
        List<float> delays = new List<float>();
        imageStreamSource.Seek(10, SeekOrigin.Begin);

        // Skips the rest of the 13-byte header and, where its flags byte at offset 10 has bit 0x80
        // set, the global colour table of 2^((flags & 7) + 1) colours of 3 bytes each.
        int flags = imageStreamSource.ReadByte();
        int skip = 2 + ColourTableSize(flags);
        for (int i = 0; i < skip; ++i) {
            imageStreamSource.ReadByte();
        }

        // Finds the first block.
        int b = imageStreamSource.ReadByte();
        // In GIF, 0x21 starts an extension block and 0x2C starts an image descriptor.
        while (b != 0x21 && b != 0x2C && b != -1) {
            b = imageStreamSource.ReadByte();
        }

        bool anim = true;
        while (anim) {
            if (b == 0x21) {
                b = imageStreamSource.ReadByte();
                // 0xF9 marks a graphic control extension; the third and fourth bytes read are the
                // delay, low byte first, in hundredths of a second, e.g. 50 gives 0.5. The fifth is
                // its transparent colour index.
                if (b == 0xF9) {
                    b = imageStreamSource.ReadByte();
                    b = imageStreamSource.ReadByte();
                    b = imageStreamSource.ReadByte();
                    b |= imageStreamSource.ReadByte() << 8;
                    delays.Add(b / 100.0f);
                    imageStreamSource.ReadByte();
                }
                // Skips the extension's data sub-blocks.
                SkipSubBlocks(imageStreamSource);
            } else if (b == 0x2C) {
                b = imageStreamSource.ReadByte();
                b = imageStreamSource.ReadByte();
                b = imageStreamSource.ReadByte();
                b = imageStreamSource.ReadByte();
                b = imageStreamSource.ReadByte();
                // The descriptor's last bytes: the rest of the size, then flags that announce a
                // local colour table the way the header's announce the global one. The LZW code
                // size and the image data sub-blocks follow.
                b = imageStreamSource.ReadByte();
                b = imageStreamSource.ReadByte();
                b = imageStreamSource.ReadByte();
                b = imageStreamSource.ReadByte();
                imageStreamSource.Seek(ColourTableSize(b), SeekOrigin.Current);
                imageStreamSource.ReadByte();
                SkipSubBlocks(imageStreamSource);
            } else if (b == -1) {
                anim = false;
            }
            b = imageStreamSource.ReadByte();
        }

        return delays;
    }
    // A colour table's size in bytes from the flags that announce it: none unless bit 0x80 is set.
    static int ColourTableSize(int flags) {
        return (flags & 0x80) != 0 ? 3 * (1 << ((flags & 7) + 1)) : 0;
    }
    // Skips data sub-blocks, each led by its length, up to the empty one.
    static void SkipSubBlocks(Stream imageStreamSource) {
        for (int n = imageStreamSource.ReadByte(); n > 0; n = imageStreamSource.ReadByte()) {
            imageStreamSource.Seek(n, SeekOrigin.Current);
        }
    }
}
