/*
 * Maps a row of queued email data for sqlite-net: a horse sale, a person, a template, recipient
 * and sender, subject, parameters, status and timing. The class has no Table attribute, so its
 * table takes the class name, and each public property becomes a column.
 */
using System;
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro.Entities
{
    public class EmailQueue
    {
        #region Properties

            /// <summary>
            /// PrimaryKey without AutoIncrement means sqlite-net inserts the value as set, so two
            /// rows left at 0 fail on the second insert.
            /// </summary>
            [PrimaryKey]
            [DataMember(EmitDefaultValue = false)]
            public int EmailId { get; set; }

            [DataMember(EmitDefaultValue = false)]
            public int HorseSaleId { get; set; }

            [DataMember(EmitDefaultValue = false)]
            public int PersonId { get; set; }

            [DataMember(EmitDefaultValue = false)]
            public int EmailTemplateId { get; set; }

            [DataMember(EmitDefaultValue = false)]
            public string RecipientEmail { get; set; }

            [DataMember(EmitDefaultValue = false)]
            public string SenderEmail { get; set; }

            [DataMember(EmitDefaultValue = false)]
            public string SenderName { get; set; }

            [DataMember(EmitDefaultValue = false)]
            public string SubjectLine { get; set; }

            [DataMember(EmitDefaultValue = false)]
            public string SaleDocGUID { get; set; }

            [DataMember(EmitDefaultValue = false)]
            public string Parms { get; set; }

            /// <summary>
            /// Status is a bare int, and its codes are not defined here.
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public int Status { get; set; }

            /// <summary>
            /// TimeSent and PingBackDate are not nullable, so a row that was never sent or pinged
            /// holds DateTime.MinValue rather than null.
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public DateTime TimeSent { get; set; }

            [DataMember(EmitDefaultValue = false)]
            public string Result { get; set; }

            /// <summary>
            /// A whole number of seconds, which is 0 when unset.
            /// </summary>
            [DataMember(EmitDefaultValue = false)]
            public int ElapsedSeconds { get; set; }

            [DataMember(EmitDefaultValue = false)]
            public DateTime PingBackDate { get; set; }

            [DataMember(EmitDefaultValue = false)]
            public string BannerImage { get; set; }

            [DataMember(EmitDefaultValue = false)]
            public int HorseID { get; set; }

            [DataMember(EmitDefaultValue = false)]
            public int ServiceProviderId { get; set; }

        #endregion
    }
}
