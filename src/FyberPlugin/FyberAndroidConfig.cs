/*
 * Declares lower-case enumerations of user profile attributes: connection type, education,
 * ethnicity, gender, marital status and sexual orientation. None sets explicit values, so each
 * member's number is its position, counting from 0.
 */
using UnityEngine;

namespace FyberPlugin
{
    public enum UserConnection
    {
        wifi,
        three_g
    }

    public enum UserEducation
    {
        other,
        none,
        high_school,
        in_college,
        some_college,
        associates,
        bachelors,
        masters,
        doctorate
    }

    public enum UserEthnicity
    {
        asian,
        black,
        hispanic,
        indian,
        middle_eastern,
        native_american,
        pacific_islander,
        white,
        other
    }

    public enum UserGender
    {
        male,
        female,
        other
    }

    public enum UserMaritalStatus
    {
        single,
        relationship,
        married,
        divorced,
        engaged
    }

    public enum UserSexualOrientation
    {
        straight,
        bisexual,
        gay,
        unknown
    }
}
