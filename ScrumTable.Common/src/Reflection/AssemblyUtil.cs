using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ScrumTable.Common.FileSystem;

namespace ScrumTable.Common.Reflection
{
    /// <summary>
    /// Extension helpers that read assembly metadata and write embedded manifest resources to disk.
    /// </summary>
    public static class AssemblyUtil
    {
        /// <summary>
        /// Extracts all entry of a assembly that has a special identificator.
        /// </summary>
        /// <param name="input">The assembly to handle.</param>
        /// <param name="resourceIdentificator">identificator to identify the right resource stream.</param>
        /// <param name="outputPath">fully qualified output path.</param>
        public static void ExtractAssemblyResources(this Assembly input, String resourceIdentificator, String outputPath)
        {
            PreCondition.AssertNotNull(input, "input");
            PreCondition.AssertNotNull(resourceIdentificator, "resourceIdentificator");
            PreCondition.AssertNotNull(outputPath, "outputPath");

            // Every resource whose name contains the identificator is written, so a short
            // identificator can match several resources.
            foreach (String assemblyResourceName in input.GetManifestResourceNames())
            {
                if (assemblyResourceName.Contains(resourceIdentificator))
                {
                    // Only the last two dot-separated parts are kept as the file name, e.g.
                    // "App.Res.Logo.png" gives "Logo.png". Two resources ending in the same two
                    // parts overwrite each other in the output directory.
                    String[] split = assemblyResourceName.Split(new Char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                    String fileName = (split.Length > 1) ? split[split.Length - 2] + "." + split[split.Length - 1] : split[split.Length - 1];
                    FileInfoUtil.SaveStreamTo(Path.Combine(outputPath, fileName), input.GetManifestResourceStream(assemblyResourceName));
                }
            }
        }

        /// <summary>
        /// Extracts an assembly resource.
        /// </summary>
        /// <param name="input">The assembly to handle.</param>
        /// <param name="resourceIdentificator">identificator to identify the right resource stream.</param>
        /// <param name="outputPath">fully qualified output file.</param>
        public static void ExtractAssemblyResource(this Assembly input, String resourceIdentificator, String outputPath)
        {
            PreCondition.AssertNotNull(input, "input");
            PreCondition.AssertNotNull(resourceIdentificator, "resourceIdentificator");
            PreCondition.AssertNotNull(outputPath, "outputPath");

            // Only the first match in manifest order is written. If nothing matches, nothing is
            // written and no error is raised.
            String foundResourceName = input.GetManifestResourceNames()
                .Where(resourceName => resourceName.Contains(resourceIdentificator))
                .FirstOrDefault();
            if (!String.IsNullOrEmpty(foundResourceName))
            {
                FileInfoUtil.SaveStreamTo(outputPath, input.GetManifestResourceStream(foundResourceName));
            }
        }

        /// <summary>
        /// Gets only the name of a specific assembly by removing version, 
        /// language and architecture specific information.
        /// </summary>
        /// <param name="ptr">The assembly to ask.</param>
        /// <returns>The name of the assembly.</returns>
        public static String GetNameOnly(this Assembly ptr)
        {
            PreCondition.AssertNotNull(ptr, "ptr");

            String assemblyName = ptr.FullName;
            Int32 indexOfFirstComma = assemblyName.IndexOf(',');

            if (indexOfFirstComma > 0)
            {
                return assemblyName.Substring(0, indexOfFirstComma);
            }
            else
            {
                return assemblyName;
            }
        }

        /// <summary>
        /// Gets the description of a specific assembly.
        /// </summary>
        /// <param name="ptr">The assembly to ask.</param>
        /// <returns>The description, otherwise an empty one.</returns>
        public static String GetAssemblyDescription(this Assembly ptr)
        {
            PreCondition.AssertNotNull(ptr, "ptr");

            // Inherited attributes are ignored. With several description attributes, the first
            // returned one wins.
            Object[] result = ptr.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
            return (result.Length > 0) ? ((AssemblyDescriptionAttribute)result[0]).Description : String.Empty;
        }

        /// <summary>
        /// Gets the product name of a specific assembly.
        /// </summary>
        /// <param name="ptr">The assembly to ask.</param>
        /// <returns>The product name, otherwise an empty one.</returns>
        public static String GetAssemblyProduct(this Assembly ptr)
        {
            PreCondition.AssertNotNull(ptr, "ptr");

            // Gives an empty string rather than null when the product attribute is absent.
            Object[] result = ptr.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            return (result.Length > 0) ? ((AssemblyProductAttribute)result[0]).Product : String.Empty;
        }

        /// <summary>
        /// Gets the product name of the assembly that defines the specified type.
        /// </summary>
        /// <typeparam name="T">A type within the assembly to ask.</typeparam>
        /// <returns>The product name, otherwise an empty one.</returns>
        public static String GetAssemblyProduct<T>()
        {
            return typeof(T).Assembly.GetAssemblyProduct();
        }
    }
}
