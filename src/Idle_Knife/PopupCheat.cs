/*
 * Builds a cheat list from a hidden item template and carries a certificate validation callback
 * for TLS connections. Start calls Init once. The mInit flag lets later Init calls still run
 * base.Init without repeating the one-time setup.
 */
using RalraLia;
using Facebook.Unity;
using System;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.UI;

public class PopupCheat : PopupBase
{
    public GameObject ScrollObj;
    public GameObject CheatItemPrefab;
    public GameObject InputObject;
    public Text InputText;
    public Button InputButton;

    bool mInit = false;

    private void Awake()
    {
        // The template stays inactive, so only the copies made by AddCheat appear in the list.
        CheatItemPrefab.gameObject.SetActive(false);
    }

    // Start is called before the first frame update
    void Start()
    {
        Init(null);
    }

    public override void Init(object[] initParams)
    {
        base.Init(initParams);

        if (mInit)
            return;
        mInit = true;
    }

    public bool MyRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
        // Any error besides chain errors, such as a name mismatch or a missing certificate,
        // rejects at once.
        if ((sslPolicyErrors & ~System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            return false;

        bool isOk = true;
        // If there are errors in the certificate chain, look at each error to determine the cause.
        if (sslPolicyErrors != 0)
        {
            for (int i = 0; i < chain.ChainStatus.Length; i++)
            {
                // For each chain status other than unknown revocation, the chain is rebuilt with
                // online revocation checks over the whole chain and a one-minute fetch timeout.
                // Any failed build makes the result false.
                if (chain.ChainStatus[i].Status != X509ChainStatusFlags.RevocationStatusUnknown)
                {
                    chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;
                    bool chainIsValid = chain.Build((X509Certificate2)certificate);
                    if (!chainIsValid)
                    {
                        isOk = false;
                    }
                }
            }
        }
        return isOk;
    }

    delegate void voidGameojectFunction(GameObject button);
    private void AddCheat(string name, voidGameojectFunction callback)
    {
        GameObject button = Instantiate(CheatItemPrefab);
        button.gameObject.SetActive(true);
        // Setting parent keeps the world scale, so the local scale is reset to one afterwards.
        button.transform.parent = ScrollObj.transform;
        button.transform.localScale = Vector3.one;
        button.GetComponentInChildren<Button>().onClick.AddListener(() =>
        {
            callback(button);
        });
        button.GetComponentInChildren<Text>().text = name;
    }
}
