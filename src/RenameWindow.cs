/*
 * Renames the player after an online sensitivity check. Rename rejects a blank name locally and
 * then starts the Request coroutine. Request sends two signed GET queries, with type 1 and type 2,
 * to a remote text-sensitivity API. It stops at the first transport error, non-zero result code or
 * sensitive score above 0.5. Only a name that passes both checks goes to PlayerInfoMgr.Rename.
 * Every outcome ends with the window hidden and the BlockScreen released.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class RenameWindow : BaseWindow
{
    [BindPath("NewName")]
    InputField inputfieldNewName;
    [BindPath("OK")]
    Button buttonOK;
    [BindPath("Cancel")]
    Button buttonCancel;

    /// <summary>
    /// Keyed once in the constructor and reused to sign every request.
    /// </summary>
    HMACSHA1 sha;

    public static RenameWindow sington { get { return Sington<RenameWindow>.instance; } }

    public RenameWindow()
    {
        sha = new HMACSHA1();
        sha.Key = Encoding.ASCII.GetBytes("<SECRET_KEY>");

        buttonOK.onClick.AddListener(Rename);
        buttonCancel.onClick.AddListener(Hide);
    }

    public void ShowEditName(string name)
    {
        Show();
        inputfieldNewName.text = name;
        inputfieldNewName.Select();
    }

    [System.Serializable]
    public class ApiResult
    {
        public int code;
        public string message;
        public double sensitive;
        public double nonsensitive;
    }

    void Rename()
    {
        string _name = inputfieldNewName.text;
        // Empty and whitespace-only names are refused before any network traffic.
        if (_name.Length == 0 || _name.All(char.IsWhiteSpace))
        {
            EmergeMessage.Emerge("昵称不能为空白");
            return;
        }
        // The Button is a MonoBehaviour, so it can host the coroutine.
        buttonOK.StartCoroutine(Request(_name));
    }

    enum NameCheckType
    {
        Legal,
        Illegal,
        Error
    }

    IEnumerator Request(string _name)
    {
        BlockScreen.sington.Show();
        // The ordinal comparer fixes the parameter order used for both signing and the URL. For
        // example, Action, Nonce, Region, SecretId, Signature and Timestamp all come before
        // content and type, because capitals sort first.
        SortedDictionary<string, string> reqFields = new SortedDictionary<string, string>(new ASCIISort())
        {
            { "Action", "TextSensitivity" },
            { "Region", "sz" },
            { "Timestamp", System.DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() },
            { "SecretId", "<SECRET_ID>" },
            { "content", _name }
        };
        NameCheckType checkType = NameCheckType.Legal;
        // Both type passes must succeed for the name to count as legal; a failure in pass 1 skips
        // pass 2.
        for(int i=1; i<=2; i++)
        {
            reqFields["type"] = i.ToString();
            // The signature is rebuilt each pass, because type and Nonce change.
            SetSignature(reqFields);
            var req = new WWW($"https://{JoinUrl(reqFields, true)}");
            yield return req;
            if (!string.IsNullOrEmpty(req.error))
            {
                checkType = NameCheckType.Error;
                break;
            }
            var rslt = JsonUtility.FromJson<ApiResult>(req.text);
            if(rslt.code == 0)
            {
                // A score of exactly 0.5 still passes.
                if (rslt.sensitive > 0.5)
                {
                    checkType = NameCheckType.Illegal;
                    break;
                }
            }
            else
            {
                checkType = NameCheckType.Error;
                break;
            }
        }
        switch(checkType)
        {
            case NameCheckType.Legal:
                bool _done = false;
                PlayerInfoMgr.sington.Rename(_name, () => { _done = true; });
                yield return new WaitUntil(() => _done);//等callback回来再继续做事
                break;
            case NameCheckType.Illegal:
                EmergeMessage.Emerge("该名称含有敏感内容");
                break;
            case NameCheckType.Error:
                EmergeMessage.Emerge("暂时无法改名");
                break;
        }
        // The window closes in every case, so after a rejection the player has to reopen it to try
        // again.
        Hide();
        BlockScreen.sington.Hide();
    }

    string JoinUrl(System.Collections.Generic.IDictionary<string, string> fields, bool escape)
    {
        // The signature is computed over the unescaped values, while the request URL carries the
        // escaped ones.
        return @"wenzhi.api.qcloud.com/v2/index.php?" + string.Join("&", fields.Select(_f => string.Format("{0}={1}", _f.Key, escape ? WWW.EscapeURL(_f.Value) : _f.Value)).ToArray());
    }

    void SetSignature(System.Collections.Generic.IDictionary<string, string> fields)
    {
        // A fresh Nonce makes each signed request distinct.
        fields["Nonce"] = Random.Range(0, int.MaxValue).ToString();
        // The previous pass's Signature is removed first, so it is not part of the string being
        // signed.
        fields.Remove("Signature");
        // The signed text is "GET" followed by host, path, "?" and the sorted query. The HMAC
        // digest goes into the query Base64-encoded.
        fields["Signature"] = System.Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes("GET" + JoinUrl(fields, false))));
    }

    class ASCIISort : System.Collections.Generic.IComparer<string>
    {
        public int Compare(string x, string y)
        {
            // This compares UTF-16 code units, so the order does not depend on the culture.
            return string.CompareOrdinal(x, y);
        }
    }

    protected override void Escape()
    {
        Hide();
    }
}
