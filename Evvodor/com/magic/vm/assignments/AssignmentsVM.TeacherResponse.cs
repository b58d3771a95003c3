/*
 * Builds and updates a teacher's response to an assignment from dynamically typed data. SetScore
 * copies grading fields onto an existing response, and CreateTeacherResponse builds a new response
 * from its text and timestamp.
 */
using System;

using System.Security.Cryptography;
using System.Data.SqlClient;

using Newtonsoft.Json.Linq;
using System.Xml.Serialization;


using evranex.com.magic.vo;
using evranex.com.magic.interfaces;
using System.Diagnostics.Contracts;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;
using MvvmFoundation.Wpf;
using System.Data.Linq;
namespace evranex.com.magic.vm.assignments
{
    public partial class AssignmentsVM : ObservableObject, IActionableObject
         {

        /// <summary>
        /// Updates the given response in place and returns that same instance, so callers can
        /// either use the return value or keep their own reference.
        /// </summary>
        AssignmentTeacherResponse                       SetScore(AssignmentTeacherResponse objLastResponse, dynamic dynScoring)
                                                        {
                                                            // If either argument is null, nothing is changed and
                                                            // the input response, which may itself be null, is
                                                            // returned.
                                                            if (objLastResponse != null && dynScoring != null)
                                                            {
                                                                // Each of the three fields is copied only when
                                                                // present, so a missing field keeps the response's
                                                                // earlier value rather than clearing it.
                                                                if (dynScoring.grade != null)
                                                                {
                                                                    objLastResponse.Grade = dynScoring.grade.ToString();
                                                                }
                                                                if (dynScoring.score != null)
                                                                {
                                                                    objLastResponse.Score = dynScoring.score.ToString();
                                                                }
                                                                if (dynScoring.maxAssignmentScore != null)
                                                                {
                                                                    // The incoming field maxAssignmentScore is stored
                                                                    // under the name HighScore.
                                                                    objLastResponse.HighScore = dynScoring.maxAssignmentScore.ToString();
                                                                }
                                                            }
                                                            return objLastResponse;
                                                        }
        AssignmentTeacherResponse                       CreateTeacherResponse(dynamic dynResponse)
                                                        {
                                                            AssignmentTeacherResponse objResponse = new AssignmentTeacherResponse();

                                                            // Because this is a dynamic assignment, the
                                                            // conversion of responseText to the property's type
                                                            // is resolved at run time.
                                                            objResponse.ResponseText = dynResponse.responseText;
                                                            // The timestamp must convert to DateTime at run
                                                            // time.
                                                            DateTime objDateTime = (DateTime)dynResponse.timeStampData;
                                                            // The T and Z are not format specifiers, so they are
                                                            // written out as literal text, and fff keeps the
                                                            // milliseconds.
                                                            objResponse.TimeSpamp = objDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

                                                            return objResponse;
                                                        }
    }
}
