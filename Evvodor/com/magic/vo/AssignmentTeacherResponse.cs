/*
 * Holds a teacher's reply to an assignment: its text, timestamp, score, grade and high score.
 */
using System;

namespace evranex.com.magic.vo
{
    /// <summary>
    /// Every value is kept as text and nothing raises change notification. Any numeric comparison
    /// of Score or HighScore must parse the strings first.
    /// </summary>
    public class AssignmentTeacherResponse
    {
        public String ResponseText
        {
            get;
            set;
        }

        public String TimeSpamp
        {
            get;
            set;
        }
        public String Score
        {
            get;
            set;
        }
        public String Grade
        {
            get;
            set;
        }
        public String HighScore
        {
            get;
            set;
        }
    }
}
