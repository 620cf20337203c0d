/*
 * Maps an email template row for sqlite-net, with a name, description, comms type, subject, body,
 * banner image and default recipient.
 */
using System.Runtime.Serialization;
using SQLite;

namespace AldeTro.Entities
{
    public class EmailTemplate
    {
        #region Properties

            /// <summary>
            /// With no Table attribute the table is named EmailTemplate. The key is assigned by the
            /// caller, not auto-incremented.
            /// </summary>
            [PrimaryKey]
            [DataMember(EmitDefaultValue = false)]
            public int EmailTemplateId { get; set; }

            [DataMember(EmitDefaultValue = false)]
            public string TemplateName { get; set; }

            [DataMember(EmitDefaultValue = false)]
            public string Description { get; set; }

            [DataMember(EmitDefaultValue = false)]
            public string CommsType { get; set; }

            [DataMember(EmitDefaultValue = false)]
            public string Subject { get; set; }

            [DataMember(EmitDefaultValue = false)]
            public string Body { get; set; }

            [DataMember(EmitDefaultValue = false)]
            public string BannerImage { get; set; }

            [DataMember(EmitDefaultValue = false)]
            public string DefaultRecipientEmail { get; set; }

        #endregion
    }
}
