/*
 * Does arithmetic on stat values of mixed numeric types. Perform<T> chooses a working type from T
 * and the runtime types of the operands, with BigFloat first, then double, then BigInteger, then
 * long. It converts both operands to that type, applies the operator through the matching private
 * overload, and then converts the result to T using the given rounding. Division by zero returns
 * zero in every working type. The conversion helpers accept the Secure wrapper types next to the
 * plain ones and give back the plain type.
 */
using System;

namespace StatMath {
    public static class StatOperation {
        /// <summary>
        /// Perform the given operation with the given parameters, using the target type
        /// 
        /// Target type is used to determine the "resulting" type of this operation.
        /// The target type <b>dictates</b> the resultant truncation/etc of the operation.
        /// </summary>
        public static object Perform<T>(Operator op, object lhs, object rhs,
            BigInteger.RoundingModeType round = BigInteger.RoundingModeType.RoundNearest, long roundToValue = 0) {
            // For example, with T=long, 7 (long) plus 2.5 (double) takes the double branch: 9.5
            // rounds to nearest, away from zero, giving 10.
            Type targetType = typeof(T);

            // At least one of these is a BigFloat.
            if (targetType == BigFloat.BigFloatType ||
                lhs is BigFloat ||
                rhs is BigFloat ||
                lhs is BigInteger && rhs is double ||
                lhs is double && rhs is BigInteger) {
                return StatOperation.ConvertTo<T>(
                    Perform(op, StatOperation.ConvertToBigFloat(lhs), StatOperation.ConvertToBigFloat(rhs)),
                    round, roundToValue);

            } else if (targetType == BasicTypes.DoubleType || lhs is double || rhs is double) {
                return StatOperation.ConvertTo<T>(
                    Perform(op, StatOperation.ConvertToDouble(lhs), StatOperation.ConvertToDouble(rhs)),
                    round, roundToValue);

            } else if (targetType == BigInteger.BigIntegerType || lhs is BigInteger || rhs is BigInteger) {
                return StatOperation.ConvertTo<T>(
                    Perform(op, StatOperation.ConvertToBigInteger(lhs, round), StatOperation.ConvertToBigInteger(rhs, round)),
                    round, roundToValue);

            } else if (targetType == BasicTypes.LongType || lhs is long || rhs is long) {
                return StatOperation.ConvertTo<T>(
                    Perform(op, StatOperation.ConvertToLong(lhs, round), StatOperation.ConvertToLong(rhs, round)),
                    round, roundToValue);

            } else {
                // Reached for any other combination, for example T=int with int operands.
                throw new ArgumentException("Invalid stat type(s): " + targetType + "=" + op + "(" + lhs.GetType() + "," + rhs.GetType() + ")");
            }
        }

        /// <summary>
        /// Perform the given operation with the given parameters
        /// </summary>
        private static BigInteger Perform(Operator op, BigInteger lhs, BigInteger rhs) {
            switch (op) {
            case Operator.Addition:
                return lhs + rhs;
            case Operator.Subtraction:
                return lhs - rhs;
            case Operator.Multiplication:
                return lhs * rhs;
            case Operator.Division:
                // if you divide by 0, return 0
                return (rhs == 0) ? 0 : lhs / rhs;
            case Operator.Exponentiation:
                // The exponent is cut down to a long through LongValue before the power is taken.
                return BigInteger.Pow(lhs, rhs.LongValue());
            case Operator.Minimum:
                return BigInteger.min(lhs, rhs);
            case Operator.Maximum:
                return BigInteger.max(lhs, rhs);
            default:
                throw new ArgumentException("Invalid Operator: " + op);
            }
        }

        /// <summary>
        /// Perform the given operation with the given parameters
        /// </summary>
        private static BigFloat Perform(Operator op, BigFloat lhs, BigFloat rhs) {
            switch (op) {
            case Operator.Addition:
                return lhs + rhs;
            case Operator.Subtraction:
                return lhs - rhs;
            case Operator.Multiplication:
                return lhs * rhs;
            case Operator.Division:
                // if you divide by 0, return 0
                return (!rhs.IsZero()) ? lhs / rhs : BigFloat.CreateWithValueZero;
            case Operator.Exponentiation:
                // rhs is made into an integer exponent first, so any fractional part of the
                // exponent is not applied.
                return BigFloat.Pow(lhs, BigInteger.FromBigFloat(rhs).LongValue());
            case Operator.Minimum:
                return BigFloat.Min(lhs, rhs);
            case Operator.Maximum:
                return BigFloat.Max(lhs, rhs);
            default:
                throw new ArgumentException("Invalid Operator: " + op);
            }
        }

        /// <summary>
        /// Perform the given operation with the given parameters
        /// </summary>
        private static double Perform(Operator op, double lhs, double rhs) {
            switch (op) {
            case Operator.Addition:
                return lhs + rhs;
            case Operator.Subtraction:
                return lhs - rhs;
            case Operator.Multiplication:
                return lhs * rhs;
            case Operator.Division:
                // if you divide by 0, return 0
                return (rhs != 0) ? lhs / rhs : 0;
            case Operator.Exponentiation:
                // Fractional exponents are allowed here. Math.Pow returns NaN for a negative base
                // with a fractional exponent.
                return Math.Pow(lhs, rhs);
            case Operator.Minimum:
                return Math.Min(lhs, rhs);
            case Operator.Maximum:
                return Math.Max(lhs, rhs);
            default:
                throw new ArgumentException("Invalid Operator: " + op);
            }
        }

        /// <summary>
        /// Perform the given operation with the given parameters
        /// </summary>
        private static long Perform(Operator op, long lhs, long rhs) {
            switch (op) {
            case Operator.Addition:
                return lhs + rhs;
            case Operator.Subtraction:
                return lhs - rhs;
            case Operator.Multiplication:
                return lhs * rhs;
            case Operator.Division:
                // if you divide by 0, return 0
                return (rhs != 0) ? lhs / rhs : 0;
            case Operator.Exponentiation:
                // The power is computed as a double and then cast, so the result is exact only
                // while it fits the 53-bit mantissa of a double. For example, 3 and 4 give 81.
                return (long)Math.Pow(lhs, rhs);
            case Operator.Minimum:
                return Math.Min(lhs, rhs);
            case Operator.Maximum:
                return Math.Max(lhs, rhs);
            default:
                throw new ArgumentException("Invalid Operator: " + op);
            }
        }

        /// <summary>
        /// Perform the given operation with the given parameters
        /// </summary>
        private static Platform.Security.SecureLong Perform(Operator op, Platform.Security.SecureLong lhs, Platform.Security.SecureLong rhs) {
            // Unwraps both operands to long, applies the same rules as the long overload,
            // including zero on division by zero, and wraps the result again.
            switch (op) {
                case Operator.Addition:
                    return (Platform.Security.SecureLong)((long)lhs + (long)rhs);
                case Operator.Subtraction:
                    return (Platform.Security.SecureLong)((long)lhs - (long)rhs);
                case Operator.Multiplication:
                    return (Platform.Security.SecureLong)((long)lhs * (long)rhs);
                case Operator.Division:
                    // if you divide by 0, return 0
                    return (Platform.Security.SecureLong)(((long)rhs != 0) ? (long)lhs / (long)rhs : 0L);
                case Operator.Exponentiation:
                    return (Platform.Security.SecureLong)(long)Math.Pow((long)lhs, (long)rhs);
                case Operator.Minimum:
                    return (Platform.Security.SecureLong)Math.Min((long)lhs, (long)rhs);
                case Operator.Maximum:
                    return (Platform.Security.SecureLong)Math.Max((long)lhs, (long)rhs);
                default:
                    throw new ArgumentException("Invalid Operator: " + op);
            }
        }

        /// <summary>
        /// Type-casting within stats
        /// </summary>
        public static object ConvertTo<T>(object val,
            BigInteger.RoundingModeType round, long roundToValue = 0) {
            // Each Secure type maps to the same converter as its plain type, so the value returned
            // is the plain form, boxed as object.
            Type targetType = typeof(T);

            if (targetType == BigFloat.BigFloatType || targetType == SecureBigFloat.SecureBigFloatType) {
                return ConvertToBigFloat(val);
            } else if (targetType == BigInteger.BigIntegerType || targetType == SecureBigInteger.SecureBigIntegerType) {
                return ConvertToBigInteger(val, round, roundToValue);
            } else if (targetType == BasicTypes.DoubleType || targetType == Platform.Security.SecureDouble.SecureDoubleType) {
                return ConvertToDouble(val);
            } else if (targetType == BasicTypes.LongType || targetType == Platform.Security.SecureLong.SecureLongType) {
                return ConvertToLong(val, round, roundToValue);
            } else {
                throw new InvalidCastException("Cannot convert " + val.GetType() + " to " + targetType);
            }
        }

        private static BigFloat ConvertToBigFloat(object val) {
            if (val is BigFloat || val is SecureBigFloat) {
                return (BigFloat)val;
            } else if (val is BigInteger || val is SecureBigInteger) {
                // A BigInteger turns into a BigFloat. A long uses the BigFloat long constructor,
                // and a double uses the double one.
                return new BigFloat((BigInteger)val);
            } else if (val is double || val is Platform.Security.SecureDouble) {
                return new BigFloat((double)val);
            } else if (val is long || val is Platform.Security.SecureLong) {
                return new BigFloat((long)val);
            } else {
                throw new InvalidCastException("Cannot convert " + val.GetType() + " to " + BigFloat.BigFloatType);
            }
        }
        private static BigInteger ConvertToBigInteger(object val,
            BigInteger.RoundingModeType round, long roundToValue = 0) {
            if (val is BigFloat || val is SecureBigFloat) {
                return BigInteger.FromBigFloat((BigFloat)val, round, roundToValue);
            } else if (val is BigInteger || val is SecureBigInteger) {
                return (BigInteger)val;
            } else if (val is double || val is Platform.Security.SecureDouble) {
                // A double goes through BigFloat so that the same rounding mode applies as for a
                // BigFloat input.
                return BigInteger.FromBigFloat(new BigFloat((double)val), round, roundToValue);
            } else if (val is long || val is Platform.Security.SecureLong) {
                return new BigInteger((long)val);
            } else {
                throw new InvalidCastException("Cannot convert " + val.GetType() + " to " + BigInteger.BigIntegerType);
            }
        }
        private static double ConvertToDouble(object val) {
            if (val is double || val is Platform.Security.SecureDouble) {
                return (double)val;
            } else if (val is long || val is Platform.Security.SecureLong) {
                return (long)val;
            } else {
                throw new InvalidCastException("Cannot convert " + val.GetType() + " to " + BasicTypes.DoubleType);
            }
        }
        /// <summary>
        /// Only doubles are rounded; longs pass through unchanged. For example, RoundNearest takes
        /// 2.5 to 3 and -2.5 to -3, RoundDown takes -2.5 to -3, and RoundUp takes 2.1 to 3.
        /// </summary>
        private static long ConvertToLong(object val, BigInteger.RoundingModeType round, long roundToValue = 0) {
            if (val is double || val is Platform.Security.SecureDouble) {
                double doubleVal;
                switch(round) {
                case BigInteger.RoundingModeType.RoundDown:
                    return (long)Math.Floor((double)val);
                case BigInteger.RoundingModeType.RoundNearest:
                    doubleVal = (double)val;
                    return (long)Math.Round(doubleVal, MidpointRounding.AwayFromZero);
                case BigInteger.RoundingModeType.RoundUp:
                    return (long)Math.Ceiling((double)val);
                case BigInteger.RoundingModeType.RoundNearestValue:
                    doubleVal = (double)val;
                    // A step of 0 would divide by zero, so it falls back to plain rounding to
                    // nearest.
                    if (roundToValue == 0) {
                        return (long)Math.Round(doubleVal, MidpointRounding.AwayFromZero);
                    }
                    // Rounds to a multiple of roundToValue. For example, 12.6 with a step of 5
                    // gives 2.52, which rounds to 3, and the result is 15.
                    doubleVal /= roundToValue;
                    return (long)(Math.Round(doubleVal, MidpointRounding.AwayFromZero) * roundToValue);
                }
            } else if (val is long || val is Platform.Security.SecureLong) {//other didn't return
                return (long)val;
            }

            // Also reached by a double when the rounding mode is not one of the four cases in the
            // switch.
            throw new InvalidCastException("Cannot convert " + val.GetType() + " to " + BasicTypes.LongType);
        }
    }
}
