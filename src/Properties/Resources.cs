/*
 * Reads resources embedded in the assembly by the manifest name "GARDENIA.Resources." plus a file
 * name. Each image property decodes a new Bitmap on every get, and each preset property returns a
 * new byte array holding an XML file. Nothing is cached, so every get reads the resource again,
 * and callers own the images they receive. A preset whose resource is absent comes back as an
 * empty array rather than null.
 */
using System.Drawing;
using System.IO;
using System.Reflection;

namespace GARDENIA.Properties
{
    /// <summary>
    /// The images and factory preset files embedded in the assembly (Properties/Resources/). The
    /// images are blank placeholders; the VX and MX presets have no data.
    /// </summary>
    internal static class Resources
    {
        private static Stream Open(string name)
        {
            // Returns null when no resource has that name. The name must match the embedded name
            // exactly, including its extension and case.
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("GARDENIA.Resources." + name);
        }

        private static byte[] GetBytes(string name)
        {
            using (Stream stream = Open(name))
            {
                if (stream == null)
                {
                    // An empty array stands for a missing preset. If it is passed to
                    // KXDataStorage.Buffer2Effector, loading it raises an XmlException, which
                    // comes out as InvalidDataException.
                    return new byte[0];
                }
                // The buffer is sized from the stream's Length, so the whole resource is read into
                // an array of exactly that size.
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                return data;
            }
        }

        private static Image GetImage(string name)
        {
            // Callers pass only the base name; ".png" is added here.
            using (Stream stream = Open(name + ".png"))
            {
                // Images loaded from a stream need the stream kept open, so the image is copied
                // into a new Bitmap before the using block disposes the stream.
                return new Bitmap(Image.FromStream(stream));
            }
        }

        /// <summary>
        /// The group selector images a to e each come as a checked and unchecked pair. Each get
        /// decodes a new Bitmap, so a caller that redraws often decodes each time.
        /// </summary>
        internal static Image group_a_checked
        {
            get { return GetImage("group_a_checked"); }
        }

        internal static Image group_a_unchecked
        {
            get { return GetImage("group_a_unchecked"); }
        }

        internal static Image group_b_checked
        {
            get { return GetImage("group_b_checked"); }
        }

        internal static Image group_b_unchecked
        {
            get { return GetImage("group_b_unchecked"); }
        }

        internal static Image group_c_checked
        {
            get { return GetImage("group_c_checked"); }
        }

        internal static Image group_c_unchecked
        {
            get { return GetImage("group_c_unchecked"); }
        }

        internal static Image group_d_checked
        {
            get { return GetImage("group_d_checked"); }
        }

        internal static Image group_d_unchecked
        {
            get { return GetImage("group_d_unchecked"); }
        }

        internal static Image group_e_checked
        {
            get { return GetImage("group_e_checked"); }
        }

        internal static Image group_e_unchecked
        {
            get { return GetImage("group_e_unchecked"); }
        }

        /// <summary>
        /// The four states of the load-to-device button: disabled, hover, normal and pressed.
        /// </summary>
        internal static Image load_data_to_device_disabled
        {
            get { return GetImage("load_data_to_device_disabled"); }
        }

        internal static Image load_data_to_device_hover
        {
            get { return GetImage("load_data_to_device_hover"); }
        }

        internal static Image load_data_to_device_normal
        {
            get { return GetImage("load_data_to_device_normal"); }
        }

        internal static Image load_data_to_device_pressed
        {
            get { return GetImage("load_data_to_device_pressed"); }
        }

        /// <summary>
        /// The RTA trace status images, ok and ng, each with a checked and an unchecked state.
        /// </summary>
        internal static Image rta_trace_ng_checked
        {
            get { return GetImage("rta_trace_ng_checked"); }
        }

        internal static Image rta_trace_ng_unchecked
        {
            get { return GetImage("rta_trace_ng_unchecked"); }
        }

        internal static Image rta_trace_ok_checked
        {
            get { return GetImage("rta_trace_ok_checked"); }
        }

        internal static Image rta_trace_ok_unchecked
        {
            get { return GetImage("rta_trace_ok_unchecked"); }
        }

        /// <summary>
        /// The four states of the save-to-file button, the same set as the load button.
        /// </summary>
        internal static Image save_data_to_file_disabled
        {
            get { return GetImage("save_data_to_file_disabled"); }
        }

        internal static Image save_data_to_file_hover
        {
            get { return GetImage("save_data_to_file_hover"); }
        }

        internal static Image save_data_to_file_normal
        {
            get { return GetImage("save_data_to_file_normal"); }
        }

        internal static Image save_data_to_file_pressed
        {
            get { return GetImage("save_data_to_file_pressed"); }
        }

        /// <summary>
        /// Factory presets are named Factory_ plus a product and a variant, with ".xml" added. A100
        /// is an MX product according to ProductsConfig.EffectorModelToFamily.
        /// </summary>
        internal static byte[] Factory_A100_Mellaria_Echo
        {
            get { return GetBytes("Factory_A100_Mellaria_Echo.xml"); }
        }

        /// <summary>
        /// E300, V5 and VHi are VX products according to ProductsConfig.EffectorModelToFamily. Each
        /// has LG, Mellaria and PT echo variants and a PT reverb.
        /// </summary>
        internal static byte[] Factory_E300_LG_Echo_Rev_1
        {
            get { return GetBytes("Factory_E300_LG_Echo_Rev_1.xml"); }
        }

        internal static byte[] Factory_E300_LG_Echo_Rev_2
        {
            get { return GetBytes("Factory_E300_LG_Echo_Rev_2.xml"); }
        }

        internal static byte[] Factory_E300_LG_Echo_Rev_3
        {
            get { return GetBytes("Factory_E300_LG_Echo_Rev_3.xml"); }
        }

        internal static byte[] Factory_E300_Mellaria_Echo
        {
            get { return GetBytes("Factory_E300_Mellaria_Echo.xml"); }
        }

        internal static byte[] Factory_E300_PT_Echo
        {
            get { return GetBytes("Factory_E300_PT_Echo.xml"); }
        }

        internal static byte[] Factory_E300_PT_Echo_Rev_4
        {
            get { return GetBytes("Factory_E300_PT_Echo_Rev_4.xml"); }
        }

        internal static byte[] Factory_E300_PT_Reverb
        {
            get { return GetBytes("Factory_E300_PT_Reverb.xml"); }
        }

        /// <summary>
        /// M5Pro belongs to the MX family, like A100, and has a single Mellaria echo preset.
        /// </summary>
        internal static byte[] Factory_M5Pro_Mellaria_Echo
        {
            get { return GetBytes("Factory_M5Pro_Mellaria_Echo.xml"); }
        }

        /// <summary>
        /// The V5 set mirrors the E300 set above, with the same variant names.
        /// </summary>
        internal static byte[] Factory_V5_LG_Echo_Rev_1
        {
            get { return GetBytes("Factory_V5_LG_Echo_Rev_1.xml"); }
        }

        internal static byte[] Factory_V5_LG_Echo_Rev_2
        {
            get { return GetBytes("Factory_V5_LG_Echo_Rev_2.xml"); }
        }

        internal static byte[] Factory_V5_LG_Echo_Rev_3
        {
            get { return GetBytes("Factory_V5_LG_Echo_Rev_3.xml"); }
        }

        internal static byte[] Factory_V5_Mellaria_Echo
        {
            get { return GetBytes("Factory_V5_Mellaria_Echo.xml"); }
        }

        internal static byte[] Factory_V5_PT_Echo
        {
            get { return GetBytes("Factory_V5_PT_Echo.xml"); }
        }

        internal static byte[] Factory_V5_PT_Echo_Rev_4
        {
            get { return GetBytes("Factory_V5_PT_Echo_Rev_4.xml"); }
        }

        internal static byte[] Factory_V5_PT_Reverb
        {
            get { return GetBytes("Factory_V5_PT_Reverb.xml"); }
        }

        /// <summary>
        /// The VHi set mirrors the E300 and V5 sets.
        /// </summary>
        internal static byte[] Factory_VHi_LG_Echo_Rev_1
        {
            get { return GetBytes("Factory_VHi_LG_Echo_Rev_1.xml"); }
        }

        internal static byte[] Factory_VHi_LG_Echo_Rev_2
        {
            get { return GetBytes("Factory_VHi_LG_Echo_Rev_2.xml"); }
        }

        internal static byte[] Factory_VHi_LG_Echo_Rev_3
        {
            get { return GetBytes("Factory_VHi_LG_Echo_Rev_3.xml"); }
        }

        internal static byte[] Factory_VHi_Mellaria_Echo
        {
            get { return GetBytes("Factory_VHi_Mellaria_Echo.xml"); }
        }

        internal static byte[] Factory_VHi_PT_Echo
        {
            get { return GetBytes("Factory_VHi_PT_Echo.xml"); }
        }

        internal static byte[] Factory_VHi_PT_Echo_Rev_4
        {
            get { return GetBytes("Factory_VHi_PT_Echo_Rev_4.xml"); }
        }

        internal static byte[] Factory_VHi_PT_Reverb
        {
            get { return GetBytes("Factory_VHi_PT_Reverb.xml"); }
        }

        /// <summary>
        /// Unlike the presets above, the VKx presets carry no product from DeviceModel, only echo,
        /// echo-reverb and reverb variants with a number.
        /// </summary>
        internal static byte[] Factory_VKx_Echo_1
        {
            get { return GetBytes("Factory_VKx_Echo_1.xml"); }
        }

        internal static byte[] Factory_VKx_Echo_2
        {
            get { return GetBytes("Factory_VKx_Echo_2.xml"); }
        }

        internal static byte[] Factory_VKx_Echo_Reverb_1
        {
            get { return GetBytes("Factory_VKx_Echo_Reverb_1.xml"); }
        }

        internal static byte[] Factory_VKx_Echo_Reverb_2
        {
            get { return GetBytes("Factory_VKx_Echo_Reverb_2.xml"); }
        }

        internal static byte[] Factory_VKx_Echo_Reverb_3
        {
            get { return GetBytes("Factory_VKx_Echo_Reverb_3.xml"); }
        }

        internal static byte[] Factory_VKx_Echo_Reverb_4
        {
            get { return GetBytes("Factory_VKx_Echo_Reverb_4.xml"); }
        }

        internal static byte[] Factory_VKx_Echo_Reverb_5
        {
            get { return GetBytes("Factory_VKx_Echo_Reverb_5.xml"); }
        }

        /// <summary>
        /// The last two VKx presets are reverb-only, read like every other preset through GetBytes.
        /// </summary>
        internal static byte[] Factory_VKx_Reverb_1
        {
            get { return GetBytes("Factory_VKx_Reverb_1.xml"); }
        }

        internal static byte[] Factory_VKx_Reverb_2
        {
            get { return GetBytes("Factory_VKx_Reverb_2.xml"); }
        }
    }
}
