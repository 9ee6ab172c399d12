enum Bad
{
    Unknown = Missing + 1
};
