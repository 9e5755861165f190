/// <summary>
/// Status codes returned by the ForceFeedback calls: Success is zero, Failure is one, and the other
/// named codes are negative.
/// </summary>
internal enum ForceFeedbackResult : int
{
    Success = 0,
    Failure = 1,
    ErrorCodeA = -2147418113,
    ErrorCodeB = -2147483647,
    ErrorCodeC = -2147483646,
    ErrorCodeD = -2147483645,
    ErrorCodeE = -2147483644,
    ErrorCodeF = -2147483643,
    ErrorCodeG = -2147483642,
    ErrorCodeH = -2147483641,
    ErrorCodeI = -2147483640,
    ErrorCodeJ = -2147483639,
}
