using LordaLin.Imms.Client;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// SR_MDTO: SR.
    /// </summary>
    /// <generated />
    public class SR_MDTO : SR_DTO
    {
        /// <summary>
        /// IHasClassCode.ClassCode:
        /// </summary>
        /// <generated />
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "9347b6b4e1fb604069977e70a0635d73";

        /// <summary>
        /// SR.deviceTasks: Device Tasks.
        /// </summary>
        /// <generated />
        [JsonPropertyName("deviceTasks")]
        public ICollection<DeviceTask_DTO> DeviceTasks { get; set; }

        /// <summary>
        /// SR.formTasks: Form Tasks.
        /// The form tasks for the service request.
        /// </summary>
        /// <generated />
        [JsonPropertyName("formTasks")]
        public ICollection<SRFormTask_DTO> FormTasks { get; set; }

        /// <summary>
        /// SR.notPermittedAttributesWithValues: Not Permitted Attributes With Values.
        /// Collection of IDs of not permitted attributes that have values for this SR.
        /// </summary>
        /// <generated />
        [JsonPropertyName("notPermittedAttributesWithValues")]
        public ICollection<long> NotPermittedAttributesWithValues { get; set; }

        /// <summary>
        /// SR.personNotificationSubscribers: Person Notification Subscribers.
        /// </summary>
        /// <generated />
        [JsonPropertyName("personNotificationSubscribers")]
        public ICollection<Person_DTO> PersonNotificationSubscribers { get; set; }

        /// <summary>
        /// SR.pmTasks: PM Tasks.
        /// </summary>
        /// <generated />
        [JsonPropertyName("pmTasks")]
        public ICollection<PMTask_DTO> PmTasks { get; set; }

        /// <summary>
        /// SR_MDTO.SR_MDTO().
        /// </summary>
        /// <generated />
        public SR_MDTO()
        {
        }
    }
}
