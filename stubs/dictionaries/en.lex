0 house houses house's houses'
0 home homes home's homes'
2 walk walks walked walked walking
2 go goes went gone going
2 be am is are was were been being
1 big bigger biggest
