using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The data of MEMO ("My Life"): a collection of images with titles, each with its questions.
/// </summary>
public class MEMODataStructures
{
    /// <summary>
    /// A collection of images, trained as one task.
    /// </summary>
    public class MEMOImageContainer
    {
        public HA_DataID ImageContainerID;
        public string ImageContainerTitle;
        public string FindImageQuestion;
        public string FindTitleQuestion;
        public List<MEMOImageData> MEMOImageDatas = new List<MEMOImageData>();

        public int ImageCount { get { return MEMOImageDatas.Count; } }

        public MEMOImageData GetMEMOImageData(int index)
        {
            return MEMOImageDatas[index];
        }

        public MEMOImageContainer(JsonData json)
        {
            ImageContainerID = new HA_DataID(json, "ImageContainerID");
            ImageContainerTitle = (string)json["ImageContainerTitle"];
            FindImageQuestion = (string)json["FindImageQuestion"];
            FindTitleQuestion = (string)json["FindTitleQuestion"];
            foreach (JsonData image in json["Images"])
            {
                MEMOImageDatas.Add(new MEMOImageData(image));
            }
        }
    }

    /// <summary>
    /// One image: its title, its file and its questions, the easy ones first.
    /// </summary>
    public class MEMOImageData
    {
        public enum ImageFormat { IFlarge }

        public string ImageTitle;
        public string ImageFileID;
        public int EasyQuestionCount;
        public List<MEMOQuestion> Questions = new List<MEMOQuestion>();

        public int AllQuestionCount { get { return Questions.Count; } }

        public MEMOImageData(JsonData json)
        {
            ImageTitle = (string)json["ImageTitle"];
            ImageFileID = (string)json["ImageFileID"];
            EasyQuestionCount = (int)json["EasyQuestionCount"];
            foreach (JsonData question in json["Questions"])
            {
                Questions.Add(new MEMOQuestion(question));
            }
        }

        public MEMOImageData(MEMOImageData other)
        {
            ImageTitle = other.ImageTitle;
            ImageFileID = other.ImageFileID;
            EasyQuestionCount = other.EasyQuestionCount;
            foreach (MEMOQuestion question in other.Questions)
            {
                Questions.Add(new MEMOQuestion(question));
            }
        }

        /// <summary>
        /// The index counts the easy questions for an easy training, all questions else.
        /// </summary>
        public MEMOQuestion GetMEMOQuestion(int index, bool easy)
        {
            return Questions[index];
        }

        /// <summary>
        /// Shows the image's picture (src/Resources/MEMO/Images/ImageFileID) in the image, then calls done or failed.
        /// </summary>
        public void DownloadImage(MonoBehaviour host, ImageFormat format, Image image, Action done, Action failed)
        {
            Sprite sprite = Resources.Load<Sprite>("MEMO/Images/" + ImageFileID);
            if (sprite == null)
            {
                failed();
                return;
            }
            image.sprite = sprite;
            done();
        }
    }

    /// <summary>
    /// A question about an image: yes/no, true/false or multiple choice with the correct answer first.
    /// </summary>
    public class MEMOQuestion
    {
        public enum QuestionFormat { QFYesNo, QFTrueFalse, QFMultipleChoice }

        public string TheQuestion;
        public QuestionFormat QFormat;
        public bool YesIsCorrect;
        public List<string> Answers = new List<string>();

        public MEMOQuestion(JsonData json)
        {
            TheQuestion = (string)json["TheQuestion"];
            QFormat = (QuestionFormat)Enum.Parse(typeof(QuestionFormat), (string)json["QFormat"]);
            YesIsCorrect = json.Keys.Contains("YesIsCorrect") && (bool)json["YesIsCorrect"];
            if (json.Keys.Contains("Answers"))
            {
                foreach (JsonData answer in json["Answers"])
                {
                    Answers.Add((string)answer);
                }
            }
        }

        public MEMOQuestion(MEMOQuestion other)
        {
            TheQuestion = other.TheQuestion;
            QFormat = other.QFormat;
            YesIsCorrect = other.YesIsCorrect;
            Answers = new List<string>(other.Answers);
        }
    }
}
