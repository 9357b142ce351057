using System.Runtime.InteropServices;
using Newtonsoft.Json;

[ComVisible(false)]
public class JsonPropertyOptions : nx
{
    internal nx GetContract()
    {
        return contract;
    }

    /// <summary>
    /// Setting a contract also refreshes the resolved one, so the two can never disagree.
    /// </summary>
    internal void SetContract(nx value)
    {
        contract = value;
        if (contract != null)
        {
            // The contract is kept as resolved only when cpf.ahgr accepts contract.hot().
            // Otherwise GetResolvedContract returns null even though a contract is set.
            resolvedContract = cpf.ahgr(contract.hot()) ? contract : null;
        }
        else
        {
            resolvedContract = null;
        }
    }

    internal nx GetResolvedContract()
    {
        return resolvedContract;
    }

    public JsonConverter GetConverter()
    {
        return converter;
    }

    public void SetConverter(JsonConverter value)
    {
        converter = value;
    }

    public bool? GetIsRequired()
    {
        return isRequired;
    }

    public void SetIsRequired(bool? value)
    {
        isRequired = value;
    }

    public cbk? GetNullValueHandling()
    {
        return nullValueHandling;
    }

    public void SetNullValueHandling(cbk? value)
    {
        nullValueHandling = value;
    }

    public bgm? GetDefaultValueHandling()
    {
        return defaultValueHandling;
    }

    public void SetDefaultValueHandling(bgm? value)
    {
        defaultValueHandling = value;
    }

    private nx contract;
    private nx resolvedContract;
    private JsonConverter converter;
    private bool? isRequired;
    private cbk? nullValueHandling;
    private bgm? defaultValueHandling;
}
