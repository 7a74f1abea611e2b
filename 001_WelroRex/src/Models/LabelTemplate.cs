/*
 * Holds label print settings and persists them as indented JSON in a per-user application-data
 * folder. Load and Save swallow every error, so callers always get a template and never see a
 * write failure.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace WelroRex.Models
{
    public class LabelTemplate
    {
        public string FontName { get; set; } = "Arial";
        public float FontSize { get; set; } = 12;
        public bool Bold { get; set; } = false;
        public bool Italic { get; set; } = false;
        public string AdditionalText { get; set; } = string.Empty;
        public float LineSpacing { get; set; } = 1.0f;
        public float MarginLeft { get; set; } = 10;
        public float MarginTop { get; set; } = 10;

        public static string GetTemplatePath()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string folderPath = Path.Combine(appData, "WelroRex");
            
            // Creates the folder as a side effect of merely resolving the path, so Load and Save
            // both find it in place.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            return Path.Combine(folderPath, "label_template.json");
        }

        public static LabelTemplate Load()
        {
            try
            {
                string path = GetTemplatePath();
                if (!File.Exists(path))
                {
                    return new LabelTemplate(); // Default values
                }

                string json = File.ReadAllText(path);
                // Properties absent from the JSON keep their initializer defaults; a file
                // containing just null deserializes to null and is replaced with a default
                // template.
                LabelTemplate template = JsonConvert.DeserializeObject<LabelTemplate>(json);
                return template ?? new LabelTemplate();
            }
            catch
            {
                return new LabelTemplate(); // Return default on error
            }
        }

        public void Save()
        {
            try
            {
                string path = GetTemplatePath();
                string json = JsonConvert.SerializeObject(this, Formatting.Indented);
                // Overwrites the whole file with all eight properties each time.
                File.WriteAllText(path, json);
            }
            catch
            {
                // Silent fail
            }
        }
    }
}
